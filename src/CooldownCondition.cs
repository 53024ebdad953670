/*
 * Gates an offer on a challenge's cooldown window. It looks up the challenge by key and writes the
 * configured hours into both the challenge and the user's data for it. It is then valid only while
 * the current time lies strictly between the user's completion time and the next cool time date.
 * Event-type cooldowns are never valid.
 */
using System;

public class CooldownCondition : Condition
{
    public enum CooldownType { Challenge, Event }

    public CooldownCondition(double hours, string key, bool useLocalTime = true, CooldownType CooldownType = CooldownType.Challenge)
	{
		this.Hours = hours;
		this.CooldownKey = key;
		this.UseLocalTime = useLocalTime;

        // The parameter shadows the enum type's name, so the enum type is written out in full on
        // the right-hand side.
        switch (CooldownType)
        {
            case CooldownType.Challenge:
                this.CDType = CooldownCondition.CooldownType.Challenge;
                break;

            case CooldownType.Event:
                this.CDType = CooldownCondition.CooldownType.Event;
                break;
        }
	}

	public string CooldownKey { get; set; }
	public double Hours { get; set; }
	public bool UseLocalTime { get; set; }
    public CooldownType CDType { get; set; }
	
	public override bool IsValid()
	{
        switch (CDType)
        {
            case CooldownType.Challenge:
                var challengeManager = ChallengeManager.Instance;
                var allChallenges = challengeManager.GetChallengesUnfiltered();

                foreach (var challenge in allChallenges)
                {
                    if (CooldownKey == challenge.Key)
                    {
                        // IsValid has a side effect: every check overwrites the cooldown hours on
                        // the matched challenge and on its user data.
                        challenge.CooldownTime = Hours;

                        // we've found the specific challenge we're looking for
                        var userData = ChallengeManager.Instance.FetchOrCreateUserData(UserManager.Instance.User, challenge);
                        userData.CooldownTime = Hours;
                        DateTime completionTime = userData.CompletedTime;
                        DateTime now = DateTime.Now;
                        if (!UseLocalTime)
                        {
                            now = DateTime.UtcNow;
                        }
                        // Both bounds are strict, so a time equal to the completion time or to
                        // NextCoolTimeDate fails. Local or UTC is chosen by UseLocalTime,
                        // defaulting to local.
                        if (now < userData.NextCoolTimeDate && now > completionTime)
                        {
                            return true;
                        }
                    }
                }
                break;

            case CooldownType.Event:
                break;
        }
        
		return false; // default to false, but this will also catch any mis-typed challenge keys in the config by not showing the offer at all
	}

    public const string ConfigKey = "TimeLimit";
}

/*
 * Blocks an offer for a number of hours after the user completed a given challenge. For Challenge
 * type it finds the first challenge with a matching key and compares the current time against
 * completion plus Hours. It is valid once that wait has passed, or when no challenge matches the
 * key. Event type, and any other value, is never valid.
 */
using System;

public class DownTimeCondition : Condition
{
    public enum DownTimeType { Challenge, Event }

    public DownTimeCondition(double hours, string key, bool useLocalTime = true, DownTimeType downTimeType = DownTimeType.Challenge)
	{
        this.Hours = hours;
        this.ChallengeKey = key;
        this.UseLocalTime = useLocalTime;
        this.DTType = downTimeType;
	}

	public string ChallengeKey { get; set; }
    public double Hours { get; set; }
    public bool UseLocalTime { get; set; }
    public DownTimeType DTType { get; set; }
	
	public override bool IsValid()
	{
        switch (DTType)
        {
            case DownTimeType.Challenge:
                var challengeManager = ChallengeManager.Instance;
                var allChallenges = challengeManager.GetChallengesUnfiltered();

                Challenge targetChallenge = null;

                foreach (var challenge in allChallenges)
                {
                    if (this.ChallengeKey == challenge.Key)
                    {
                        targetChallenge = challenge;
                        break;
                    }
                }

                if (targetChallenge != null)
                {
                    var userData = ChallengeManager.Instance.FetchOrCreateUserData(UserManager.Instance.User, targetChallenge);
                    // For example, a completion at 12:00 with Hours 6 stays invalid until 18:00.
                    DateTime completionTimePlusDownTime = userData.CompletedTime.AddHours(this.Hours);
                    // UTC is the starting choice and is replaced by local time when UseLocalTime
                    // is true, which is the constructor's default.
                    DateTime now = DateTime.UtcNow;
                    if (this.UseLocalTime)
                    {
                        now = DateTime.Now;
                    }
                    if (now < completionTimePlusDownTime)
                    {
                        return false; // still needs to wait downtime
                    }
                }

                return true; // downtime expired or doesn't apply

            case DownTimeType.Event:
                return false;

            default:
                return false;
        }
	}

    public const string ConfigKey = "Cooldown";
}

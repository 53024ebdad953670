/*
 * Holds one push campaign as read-only values and decides for each user whether its reward can
 * still be collected; a per-campaign user flag marks collection.
 */
using System;
using Engine;

/// <summary>
/// POCO object for storing push campaign data.
/// </summary>
public class PushData
{
    public const string FLAG_PREFIX = "CollectedPush_";

    public PushData(
		string id,
		bool isActive,
		string rewardType,
		int rewardAmount,
		DateTime startsAt,
		DateTime expiresAt,
		int experimentVariant,
		string platform,
		string targetVersion)
    {
		this.ID = id;
        this.IsActive = isActive;
        // A reward exists only when the type is non-empty and the amount is positive; otherwise
        // Reward is null.
        this.Reward = (!string.IsNullOrEmpty(rewardType) && rewardAmount > 0) ? new Resource() { Name = rewardType, Count = rewardAmount } : null;
        this.StartsAt = startsAt;
        this.ExpiresAt = expiresAt;
        this.ExperimentVariant = experimentVariant;
        this.Platform = platform;
        this.TargetVersion  = targetVersion;
    }

	public string ID { get; private set; }
    public bool IsActive { get; private set; }
    public Resource Reward { get; private set; }
    public DateTime StartsAt { get; private set; }
    public DateTime ExpiresAt { get; private set; }
    public int ExperimentVariant { get; private set; }
    public string Platform { get; private set; }
    public string TargetVersion { get; private set; }
    
    /// <summary>
    /// Determines if the specified user is eligible to receive
    /// this campaign's reward.
    /// </summary>
    public bool IsUserEligible(User user)
    {
        // The platform to match is fixed as android and is compared with the lowercased campaign
        // Platform, so "Android" also matches.
        string platform = "android";
        bool isInTimeFrame = false;
        var now = System.DateTime.UtcNow;
        // Both time bounds are exclusive and are checked against UtcNow.
        if (IsActive && StartsAt < now && ExpiresAt > now) isInTimeFrame = true;
        // A negative variant matches every experiment group, and an empty Platform or
        // TargetVersion matches any value. The user is refused once the flag FLAG_PREFIX plus ID
        // is set, for example "CollectedPush_42".
        return isInTimeFrame && (ExperimentVariant < 0 || ExperimentVariant == UserManager.Instance.GetExperiment("PushNotifs")) && (string.IsNullOrEmpty(Platform) || Platform.ToLower() == platform) && (string.IsNullOrEmpty(TargetVersion) || TargetVersion == PlatformConstants.GAME_VERSION) && !user.HasFlag(FLAG_PREFIX + ID);
    }
}

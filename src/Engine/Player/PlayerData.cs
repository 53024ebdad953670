using System;
using System.Collections.Generic;
using Engine.Config;

namespace Engine
{
    /// <summary>
    /// The player's state in one challenge.
    /// </summary>
    public class ChallengeData
    {
        public string Key;
        public string ChallengeName;
        public double Progress;
        public int GoalTier;
        public bool Completed;
        public DateTime CompletedTime;
        public double CooldownTime;
        public DateTime NextCoolTimeDate;
        public bool Redeemed;
        public bool Failed;
        public string Badge;
        public Resource Reward;
    }

    /// <summary>
    /// The player's state in the running mission.
    /// </summary>
    public class MissionData
    {
        public double Progress;
        public double Goal;
        public int SpinsCompleted;
        public DateTime? FirstSpinTime;
        public ChainLayout ChainLayout;
        public bool Failed;
    }

    /// <summary>
    /// A store purchase that may not have been consumed yet, kept to grant it when the store
    /// reports it again.
    /// </summary>
    public class LeftOverPurchase
    {
        public string Name;
        public float Price;
        public List<Resource> ResourceGrants;
    }

    /// <summary>
    /// The player's progress along a machine's progression track.
    /// </summary>
    public class MachineProgressionData
    {
        public int CurrentStage;
        public float Progress;
        public double GoalAmount;
        public List<bool> TrophiesRewarded;
        public double CurrentTrophyRewardAmount;
    }

    /// <summary>
    /// A Facebook friend of the player, with the invite bounty state.
    /// </summary>
    public class FBFriend
    {
        public string ID;
        public string Name;
        public string FirstName;
        public string LastName;
        public string Gender;
        public bool Installed;
        public DateTime? LastInvite;
        public string InstallBounty;
        public bool CollectedInstallBounty;
        public bool CollectedInviteBounty;
    }
}

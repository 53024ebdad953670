// The groups of the experiments that the lobby reads (UserManager.GetExperiment); Default is the
// control group, 0.

public enum AggressiveMarqueeExperimentGroup
{
    Default = 0
}

public enum AppNotifFlowExperimentGroup
{
    Default = 0
}

public enum BonusWheelHourlyProgressExperimentGroups
{
    Default = 0
}

public enum CrmInterventionExperimentGroup
{
    Default = 0
}

public enum ExplicitAllPageGroups
{
    Default = 0
}

public enum FTUEDoubleHourlyBonusGroups
{
    Default = 0,
    /// <summary>
    /// This experiment's only group besides the control; any other number cast to this enum names
    /// no member.
    /// </summary>
    DoubleHourlyBonus = 1
}

public enum LargeLobbyCarouselExpGroups
{
    /// <summary>
    /// The control group at 0 is named DefaultCarousel here, not Default as in the other enums.
    /// </summary>
    DefaultCarousel = 0,
    CarouselActivated = 1
}

public enum RewardedVideoExperimentGroup
{
    Default = 0,
    /// <summary>
    /// The only variant besides the control group.
    /// </summary>
    Group1 = 1
}

public enum ThirdPartyWebGamesExperimentGroup
{
    Default = 0
}

public enum VideoSlotsIntroGroups
{
    Default = 0
}

public enum XPromoLobbyDialogGroup
{
    Default = 0
}

using Engine;
using UnityEngine;
using Xunit;

/// <summary>
/// The state machines' transitions, through the ad placement machine the game runs: a transition
/// exits the current state, then makes the next one current and enters it, so a state that moves
/// on from its EnterState is left at once, and a state that is left stops reacting.
/// </summary>
[Collection("Engine")]
public class StateMachineTests
{
    static AdStateMachine NewAdMachine(bool pastFtue)
    {
        EngineHost.Reset();
        MoPubManager.OnInterstitialLoadedEvent = null;
        UserManager.Instance.User = new User();
        if (pastFtue)
        {
            UserManager.Instance.User.SetFlag("Ftue_Has_Ended");
        }
        return new AdStateMachine();
    }

    [Fact]
    public void APreloadDuringTheFtueGoesThroughTheAttemptToTheFailedState()
    {
        AdStateMachine ads = NewAdMachine(false);
        Assert.IsType<IdleAdState>(ads.CurrentState);

        Assert.True(ads.PreLoadAd("Lobby_Started", "unit"));

        Assert.IsType<LoadFailedAdState>(ads.CurrentState);
        Assert.False(ads.PreLoadAd("Lobby_Started", "unit"));
    }

    [Fact]
    public void AFillWhileLoadingIsRecordedAndTheMachineGoesBackToIdle()
    {
        AdStateMachine ads = NewAdMachine(true);
        ads.PreLoadAd("Lobby_Started", "unit");
        Assert.IsType<LoadAdState>(ads.CurrentState);

        MoPubManager.OnInterstitialLoadedEvent("unit", "Interstitial");

        Assert.True(UserManager.Instance.User.AdUnitLoadMap["unit"]);
        Assert.IsType<IdleAdState>(ads.CurrentState);
    }

    [Fact]
    public void TheLoadingStateStopsListeningOnceTheMachineLeavesIt()
    {
        AdStateMachine ads = NewAdMachine(true);
        ads.PreLoadAd("Lobby_Started", "unit");

        // More than five refused requests force the machine back to idle.
        for (int i = 0; i < 6; i++)
        {
            Assert.False(ads.TriggerPlacement("Spin", "unit"));
        }
        Assert.IsType<IdleAdState>(ads.CurrentState);

        if (MoPubManager.OnInterstitialLoadedEvent != null)
        {
            MoPubManager.OnInterstitialLoadedEvent("unit", "Interstitial");
        }

        Assert.False(UserManager.Instance.User.AdUnitLoadMap["unit"]);
    }
}

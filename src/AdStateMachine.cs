/*
 * Drives ad placements through a chain of states, each running its check in EnterState and then
 * moving the owning machine to the next state or back to idle. A trigger runs through the active
 * check, the new-user check and then the payer check; a preload goes straight to the load state.
 * Requests are accepted only while the machine is idle.
 */
using UnityEngine;

#region AdStates
public class AdState : BaseState
{
    public string AdSource;
    public string AdUnitKey;

    public AdState(string source, string adUnitKey) : base()
    {
        AdSource = source;
        AdUnitKey = adUnitKey;
    }

    public override void EnterState()
    {
        base.EnterState();

        // Idle states carry a null source, so entering idle is not logged.
        if (AdSource != null)
        {
            Debug.Log(AdSource + ": " + GetType().Name + ", AdUnit: " + AdUnitKey);
        }
    }

    public void AbandonPlacement(string source, string adUnitKey)
    {
        Debug.Log("AbandonPlacement reason: " + source + ", AdUnit: " + adUnitKey);
        // Every abandonment puts the machine in a fresh idle state, so the next request is
        // accepted.
        StateMachine.TransitionTo(new IdleAdState());
    }
}

public class IdleAdState : AdState
{
    public IdleAdState() : base(null, null) { }
}

public class ActiveCheckAdState : AdState
{
    public ActiveCheckAdState(string source, string adUnitKey) : base(source, adUnitKey) { }

    public override void EnterState()
    {
        base.EnterState();
        bool adsActive = AdManager.Instance.CanShowAds();
        if (adsActive)
        {
            StateMachine.TransitionTo(new NewUserStatusCheckAdState(AdSource, AdUnitKey));
        }
        else
        {
            AbandonPlacement("Placement inactive or CanShowAds() false", AdUnitKey);
        }
    }
}

public class NewUserStatusCheckAdState : AdState
{
    public NewUserStatusCheckAdState(string source, string adUnitKey) : base(source, adUnitKey) { }

    public override void EnterState()
    {
        base.EnterState();
        // The placement continues only once the user has the Ftue_Has_Ended flag.
        if (UserManager.Instance.User.HasFlag("Ftue_Has_Ended"))
        {
            StateMachine.TransitionTo(new PayerStatusCheckAdState(AdSource, AdUnitKey));
        }
        else
        {
            AbandonPlacement("User is still in Ftue", AdUnitKey);
        }
    }
}
#endregion AdStates

public class AdStateMachine : BaseStateMachine
{
    /// <summary>
    /// Counts consecutive requests rejected because the machine was not idle; it is reset whenever
    /// a request is accepted.
    /// </summary>
    public int NotIdleFailures = 0;

    public AdStateMachine() : base()
    {
        TransitionTo(new IdleAdState());
    }

    public bool TriggerPlacement(string source, string adUnitKey)
    {
        // Any state other than idle counts as busy.
        if (CurrentState is IdleAdState)
        {
            NotIdleFailures = 0;
            TransitionTo(new ActiveCheckAdState(source, adUnitKey));
            return true;
        }

        ++NotIdleFailures;
        // After more than five rejected requests the machine forces itself back to idle and
        // the counter starts again from zero.
        if (NotIdleFailures > 5)
        {
            NotIdleFailures = 0;
            TransitionTo(new IdleAdState());
        }

        return false;
    }


    /// <summary>
    /// Uses the same idle gate and busy counter as TriggerPlacement, but an accepted preload starts
    /// at the load state instead of the checks.
    /// </summary>
    public bool PreLoadAd(string source, string adUnitKey)
    {
        if (CurrentState is IdleAdState)
        {
            NotIdleFailures = 0;
            TransitionTo(new AttemptLoadAdState(source, adUnitKey));
            return true;
        }

        ++NotIdleFailures;
        // The counter is shared with TriggerPlacement, so busy calls of both kinds add up.
        // Example: the sixth busy call in a row forces idle and still returns false, and the
        // seventh is accepted.
        if (NotIdleFailures > 5)
        {
            NotIdleFailures = 0;
            TransitionTo(new IdleAdState());
        }

        return false;
    }
}

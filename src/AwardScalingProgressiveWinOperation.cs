/*
 * Awards a scaling progressive jackpot for a spin. It asks the machine's scaling progressive
 * manager for the amount, appends that amount to the spin result's winnings as a static credit
 * payout, and credits the user with the same amount at once. When the spin was paid in credits,
 * the progressive ID is first remapped by bet size.
 */
using System.Collections;
using UnityEngine;
using Engine;

public class AwardScalingProgressiveWinOperation : MachineViewOperation
{
    private int ProgID;
    private Engine.SpinResult Result;

    public AwardScalingProgressiveWinOperation(SimpleMachineView view, double progID, Engine.SpinResult result) : base(view)
    {
        Skippable = false;
        SkipBlock = true;
        AutoComplete = true;
        ProgID = (int)progID;
        Result = result;
    }

    protected override IEnumerator Process()
	{
        var progMgr = PersistedLogicManager.Instance.GetScalingProgManagerForMachine(View.Machine.Config.Name);

        if(progMgr == null)
        {
            throw new System.Exception("In AwardScalingProgressiveWinOperation.cs:Process() - ScalingProgManager is NULL");
        }

        // The name check ignores case. The cost count is negated before the lookup, so a cost
        // count of -500 is passed as a bet of 500.
        if (Result.SpinCost.Name.ToLower() == "credits")
        {
            ProgID = progMgr.GetProgIDForMinBet( Result.SpinCost.Count * -1, ProgID);
        }

        var payout = new Payout();
        payout.Amount = progMgr.AwardProgressive(ProgID);
        payout.RewardType = "Credits";
        payout.StaticPayout = true;

        var win = new Engine.Winning();
        win.Payout = payout;
        win.Multiplier = 1;

        Result.Winnings.Add(win);

        UserManager.Instance.User.UpdateResource(new Resource() { Name = "Credits", Count = payout.Amount });

		Complete();

        yield break;
    }
}

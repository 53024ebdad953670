using System;
using Engine;

/// <summary>
/// Deal or no deal: once the view has drawn the offer range, the machine makes an offer at a
/// time; the player takes it, or passes while tries are left. Taking pays it and completes the
/// bonus.
/// </summary>
public class StartDealNoDealState : BonusState
{
    private DealNoDealBonusMachine DealMachine;
    private IDealOrNoDealBonusView DealView;

    public StartDealNoDealState()
    {
    }

    public override void EnterState()
    {
        DealMachine = Machine as DealNoDealBonusMachine;
        DealView = View as IDealOrNoDealBonusView;
        double bet = GetAnteOrBet(DealMachine.Config);
        Seeded(options => DealMachine.Begin(bet, options.PRNG));

        User.GetResource("Bonus").Count = 0;
        User.GetResource("EndBonus").Count = 0;
        (StateMachine as BonusStateMachine).TotalWinnings = 0;

        DealView.OnTakeDeal += View_OnTakeDeal;
        DealView.OnPassDeal += View_OnPassDeal;
        if (View is DealNoDealBonusView)
        {
            (View as DealNoDealBonusView).OnBegin += NextOffer;
        }
        DealView.SetOfferInfo(DealMachine.GetLowOffer(bet), DealMachine.GetHighOffer(bet), DealMachine.TriesLeft);
        if (!(View is DealNoDealBonusView))
        {
            NextOffer();
        }

        base.EnterState();
    }

    private void NextOffer()
    {
        double offer = DealMachine.NextOffer();
        DealView.SetCurrentOffer(offer, DealMachine.TriesLeft);
    }

    private void View_OnPassDeal()
    {
        if (DealMachine.TriesLeft > 0)
        {
            NextOffer();
        }
    }

    private void View_OnTakeDeal()
    {
        double amount = DealMachine.TakeOffer(User);
        (StateMachine as BonusStateMachine).TotalWinnings = amount;
        DealView.CompleteBonus(amount);
    }

    public override void ExitState()
    {
        DealView.OnTakeDeal -= View_OnTakeDeal;
        DealView.OnPassDeal -= View_OnPassDeal;
        if (View is DealNoDealBonusView)
        {
            (View as DealNoDealBonusView).OnBegin -= NextOffer;
        }
        base.ExitState();
    }
}

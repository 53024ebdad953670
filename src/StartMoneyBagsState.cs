using System;
using Engine;

/// <summary>
/// Money bags: once the bags are shown, the machine offers sums of two or three bags; the player
/// takes one, or passes while tries are left. Taking pays it and completes the bonus.
/// </summary>
public class StartMoneyBagsState : BonusState
{
    private MoneyBagsBonusMachine BagsMachine;
    private IMoneyBagsBonusView BagsView;

    public StartMoneyBagsState()
    {
    }

    public override void EnterState()
    {
        BagsMachine = Machine as MoneyBagsBonusMachine;
        BagsView = View as IMoneyBagsBonusView;
        double bet = GetAnteOrBet(BagsMachine.Config);
        Seeded(options => BagsMachine.Begin(bet, options.PRNG));

        User.GetResource("Bonus").Count = 0;
        User.GetResource("EndBonus").Count = 0;
        (StateMachine as BonusStateMachine).TotalWinnings = 0;

        BagsView.OnTakeDeal += View_OnTakeDeal;
        BagsView.OnPassDeal += View_OnPassDeal;
        if (View is MoneyBagsBonusView)
        {
            // The bags are labelled with their worth at this bet.
            (View as MoneyBagsBonusView).Bet = (int)bet;
            (View as MoneyBagsBonusView).OnBegin += NextOffer;
        }
        BagsView.SetOfferInfo(BagsMachine.TriesLeft);
        if (!(View is MoneyBagsBonusView))
        {
            NextOffer();
        }

        base.EnterState();
    }

    private void NextOffer()
    {
        double offer = BagsMachine.NextOffer();
        BagsView.SetCurrentOffer(offer, BagsMachine.CurrentPrize, BagsMachine.TriesLeft);
    }

    private void View_OnPassDeal()
    {
        if (BagsMachine.TriesLeft > 0)
        {
            NextOffer();
        }
    }

    private void View_OnTakeDeal()
    {
        double amount = BagsMachine.TakeOffer(User);
        (StateMachine as BonusStateMachine).TotalWinnings = amount;
        BagsView.CompleteBonus(amount);
    }

    public override void ExitState()
    {
        BagsView.OnTakeDeal -= View_OnTakeDeal;
        BagsView.OnPassDeal -= View_OnPassDeal;
        if (View is MoneyBagsBonusView)
        {
            (View as MoneyBagsBonusView).OnBegin -= NextOffer;
        }
        base.ExitState();
    }
}

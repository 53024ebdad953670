using System;
using System.Linq;
using Engine;

/// <summary>
/// Base of the states of a bonus screen: reaches the bonus machine, view and player through its
/// BonusStateMachine.
/// </summary>
public class BonusState : BaseState
{
    public BonusState()
    {
    }

    private BonusStateMachine Bonus
    {
        get { return StateMachine as BonusStateMachine; }
    }

    public ISlotMachine Machine
    {
        get { return Bonus.Machine; }
    }

    public IBonusView View
    {
        get { return Bonus.View; }
    }

    public User User
    {
        get { return Bonus.User; }
    }

    /// <summary>
    /// The amount the bonus plays for: the ante when one is placed on a machine with the ante bet
    /// modifier (the ante stands in for the bet in features), else the bet.
    /// </summary>
    public double GetAnteOrBet(MachineConfig config)
    {
        if (User.AnteAmount > 0 && GameEventManager.Instance.GetAnteBetModifier(config.Name) != null)
        {
            return User.AnteAmount;
        }
        return User.BetAmount;
    }

    /// <summary>
    /// Plays the round with the spin PRNG that SlotLogic seeds for the game's main slot, and
    /// saves its seed after, as a slot spin does.
    /// </summary>
    protected void Seeded(Action<SpinOptions> play)
    {
        var options = new SpinOptions();
        SlotLogic.PrespinSetup(Bonus.UI.CurrentPrimarySlotConfig, options);
        play(options);
        SlotLogic.PostSpinSetup(Bonus.UI.CurrentPrimarySlotConfig, options);
    }

    /// <summary>
    /// Spins the bonus machine (it pays the player), clears the counters that started the bonus
    /// and records the credits won as the bonus total.
    /// </summary>
    protected Spin PlayRound(MachineConfig config)
    {
        Spin spin = null;
        Seeded(options => spin = Machine.Spin(GetAnteOrBet(config), User, options));
        User.GetResource("Bonus").Count = 0;
        User.GetResource("EndBonus").Count = 0;
        Bonus.TotalWinnings = spin.Result.WinningResources.Where(r => r.Name == "Credits").Sum(r => r.Count);
        return spin;
    }
}

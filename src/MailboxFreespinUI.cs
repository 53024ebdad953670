/*
 * Runs mailbox-granted free spins and their counter widget. Start works out a docked and a
 * centered position and, if the user holds mailFreespins, calls StartFreeSpin. StartFreeSpin finds
 * either a SimpleMachineRoot or a GameLogic, caches it, locks the bet buttons, picks a bet from
 * the reward and plays the intro. The intro ends in UpdateCounter, which starts an autospin while
 * spins remain and plays the outro once the count reaches zero.
 */
using UnityEngine;
using Engine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System.Collections.Generic;

public class MailboxFreespinUI : MonoBehaviour
{
    public GameObject FreespinUI;
    public tk2dTextMesh RespinCounter;
    public GameObject FreespinUIDocked;
    public GameObject FreespinUITournamentDocked;
    public GameObject FreespinUICentered;
    private Vector3 GUIDockedPosition { get; set; }
    private Vector3 GUICenterPosition { get; set; }

    private SimpleMachineRoot MachineRoot { get; set; }
    private GameLogic GameLogic { get; set; }


    void Start()
    {
        if (FreespinUI != null)
        {
            // With TournamentsV2 at 0, the default docked spot is the widget's current position
            // shifted 80 units left.
            int xOffset = 0;
            if(UserManager.Instance.GetExperiment("TournamentsV2") == 0)
            {
                xOffset = -80;
            }

            this.GUIDockedPosition = new Vector3(this.FreespinUI.transform.localPosition.x + xOffset, this.FreespinUI.transform.localPosition.y, this.FreespinUI.transform.localPosition.z);
            // The fallback center is a fixed local point, replaced below when FreespinUICentered
            // is assigned.
            this.GUICenterPosition = new Vector3(24, -155, this.FreespinUI.transform.localPosition.z);

            if(FreespinUIDocked != null)
            {
                // FreespinUITournamentDocked is consulted only when FreespinUIDocked is also
                // assigned. Otherwise the offset position above is kept.
                if(UserManager.Instance.GetExperiment("TournamentsV2") == 0)
                {
                    GUIDockedPosition = FreespinUIDocked.transform.localPosition;
                }
                else if(FreespinUITournamentDocked != null)
                {
                    GUIDockedPosition = FreespinUITournamentDocked.transform.localPosition;
                }
            }

            if (FreespinUICentered != null)
            {
                GUICenterPosition = FreespinUICentered.transform.localPosition;
            }

            double freeSpinAmt = UserManager.Instance.User.GetResource("mailFreespins").Count;
            if (freeSpinAmt > 0)
            {
                StartFreeSpin();
            }
            else
            {
                this.FreespinUI.SetActive(false);
            }
        }
    }


    /// <summary>
    /// Every bet not above the reward amount is applied in list order, so the last qualifying bet
    /// wins. For bets 100, 500 and 1000 with a reward of 600, the bet is set to 100 and then to
    /// 500, ending at 500.
    /// </summary>
    private void SetBetAmount()
    {
        double betAmount = UserManager.Instance.User.GetResource("mailFreespinsBetAmountReward").Count;

        if(betAmount > 0)
        {
            // If neither machine was found, an empty machine name is passed to the bet lookup.
            string machine = string.Empty;

            if(MachineRoot != null)
            {
                machine = MachineRoot.Logic.PrimaryMachine.Config.Name;
            }
            else if(GameLogic != null)
            {
                machine = GameLogic.CurrentPrimarySlotConfig.Name;
            }

            // Bets are looked up for ten levels above the user's current level.
            List<Bet> bets = ConfigManager.Instance.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum + 10, machine);

            for (int i = 0; i < bets.Count; i++)
            {
                if (betAmount >= bets[i].BetAmount)
                {
                    if(MachineRoot != null)
                    {
                        this.MachineRoot.UI.CurrentSlotMachineUI.Bet = bets[i].BetAmount;
                    }
                    else if (GameLogic != null)
                    {
                        this.GameLogic.UI.CurrentSlotMachineUI.Bet = bets[i].BetAmount;
                    }
                    UserManager.Instance.User.SetBet(bets[i].BetAmount);
                }
            }
        }
    }

    /// <summary>
    /// Shrinks the widget to 0.1 scale over 0.5 s and then hides it. ShowIntro restores the scale
    /// to 1.
    /// </summary>
    private void ShowOutro()
    {
        Sequence seq = new Sequence();
        seq.Append(HOTween.To(FreespinUI.transform, 0.5f, new TweenParms().Prop("localScale", new Vector3(0.1f, 0.1f, 1f))));
        seq.AppendCallback(delegate ()
        {
            FreespinUI.SetActive(false);
        });
        seq.Play();
    }

    /// <summary>
    /// A SimpleMachineRoot takes priority. GameLogic is used only when it has a current slot
    /// machine.
    /// </summary>
    private void StartFreeSpinForMachine()
    {
        if(MachineRoot != null)
        {
            StartFreeSpinForSimpleMachine(MachineRoot);
        }
        else if(GameLogic != null && GameLogic.CurrentSlotMachine != null)
        {
            StartFreeSpinForStateMachine(GameLogic);
        }
    }

    /// <summary>
    /// The widget appears at the center, pops to 1.2 and back to 1.0 over 1 s, slides to the dock
    /// over 1 s and waits 1 s. Only then does UpdateCounter start the first spin, about 3 s after
    /// the intro begins.
    /// </summary>
    private void ShowIntro()
    {

        this.FreespinUI.SetActive(true);
        FreespinUI.transform.localPosition = new Vector3(this.GUICenterPosition.x, this.GUICenterPosition.y, this.GUICenterPosition.z);
        Sequence seq = new Sequence();
        seq.Append(HOTween.To(FreespinUI.transform, 0.5f, new TweenParms().Prop("localScale", new Vector3(1.2f, 1.2f, 1f))));
        seq.Append(HOTween.To(FreespinUI.transform, 0.5f, new TweenParms().Prop("localScale", new Vector3(1.0f, 1.0f, 1f))));
        seq.Append(HOTween.To(FreespinUI.transform, 1f, new TweenParms().Prop("localPosition", new Vector3(this.GUIDockedPosition.x, this.GUIDockedPosition.y, this.GUIDockedPosition.z))));
        seq.AppendInterval(1f);
        seq.AppendCallback(delegate ()
        {
            UpdateCounter();
        });
        seq.Play();
    }

    private void StartFreeSpinForSimpleMachine(SimpleMachineRoot simpleMachine)
    {
        // Starts one autospin now and enables forced autospin so later spins continue.
        StartCoroutine(simpleMachine.TryOneAutoSpin());
        simpleMachine.EnableForceAutospin();
    }

    private void StartFreeSpinForStateMachine(GameLogic GameLogic)
    {
        // Free spins start only on the Normal screen type. On any other screen this does nothing.
        if(GameLogic.MainSlot.ScreenType == "Normal")
        {
            GameLogic.EnableForceAutospin();
        }
    }

    public void StartFreeSpin()
    {
        double freeSpinAmt = UserManager.Instance.User.GetResource("mailFreespins").Count;
        this.RespinCounter.text = "" + freeSpinAmt;
        // GameLogic is searched only when no SimpleMachineRoot exists. Both references are cached
        // for SetBetAmount and StartFreeSpinForMachine.
        MachineRoot = FindObjectOfType<SimpleMachineRoot>() as SimpleMachineRoot;
        if (MachineRoot == null)
        {
            GameLogic = FindObjectOfType<GameLogic>() as GameLogic;
            if(GameLogic != null)
            {
                GameLogic.UI.CurrentSlotMachineUI.SetBetButtonStates(false);
            }
        }
        else
        {
            MachineRoot.UI.CurrentSlotMachineUI.SetBetButtonStates(false);
        }
        SetBetAmount();
        ShowIntro();
    }

    public void UpdateCounter()
    {
        if (FreespinUI != null)
        {
            double freeSpinAmt = UserManager.Instance.User.GetResource("mailFreespins").Count;
            this.RespinCounter.text = "" + freeSpinAmt;

            // The remaining count is read again each time, so this method decides between the next
            // spin and the outro.
            if (freeSpinAmt > 0)
            {
                StartFreeSpinForMachine();
            }
            else
            {
                ShowOutro();
            }
        }
    }
}

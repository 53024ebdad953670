/*
 * Shows a slot machine's progressive jackpot panel. Init saves the collect button's laid-out
 * position, then hides the button at zero. ShowProgressiveJackpotWin works out the amount, slides
 * the panel to RewardTweenEnd and then slides the button back to its saved position. Pressing the
 * button plays the drain sounds, hides the button and calls the callback stored by the show call;
 * HideProgressiveJackpotWin slides the panel back to RewardTweenStart. Init must run first,
 * because the other methods use its sound and slot config.
 */
using Engine;
using Holoville.HOTween;
using System.Linq;
using UnityEngine;

public class ProgressiveJackpotMachineGUI : MonoBehaviour
{
    /// <summary>
    /// Length of the repeated jackpot sound, in seconds; at 0 OnClicked plays no drain sound.
    /// </summary>
    public static int JACKPOT_DRAIN_TIME = 0;

    public Transform RewardTweenStart;
    public Transform RewardTweenEnd;
    public tk2dUIItem CollectButton;
    public tk2dTextMesh JackpotAmount;
    public GameObject WinLights;
    public tk2dUIItem ShowBestSelectButton;

    public GameObject RainVFX;

    private SimpleSound m_sound;
    private Vector3 m_collectButtonEndPostion;
    private UILogic m_ui;
    private System.Action m_onCollectClickAction;
    private SlotConfig m_slotConfig;

    public void Init(SlotConfig slotConfig)
    {
        m_slotConfig = slotConfig;
        m_sound = new SimpleSound(slotConfig.Name);
        // Saved so ShowProgressiveJackpotWin can tween the button back to where it was laid out.
        m_collectButtonEndPostion = CollectButton.transform.localPosition;
        CollectButton.transform.localPosition = Vector3.zero;
        CollectButton.gameObject.SetActive(false);
        // OnDown fires as soon as the button is pressed, not on release.
        CollectButton.OnDown += OnClicked;
        if (ShowBestSelectButton != null)
        {
            ShowBestSelectButton.OnClick += ShowBetSelect;
        }
        m_ui = FindObjectOfType<UILogic>();

        if (RainVFX != null)
        {
            RainVFX.SetActive(false);
        }
    }

    void ShowBetSelect()
    {
        if (m_ui != null)
        {
            m_ui.ShowProgressiveJackpotDialog(m_slotConfig);
        }
    }

    public void UpdateJackpot(double jackpotAmount)
    {
        JackpotAmount.text = string.Format("{0:n0}", jackpotAmount);
    }

    public void ShowProgressiveJackpotWin(System.Action onComplete, double amount = 0)
    {
        double jackpotAmount = UserManager.Instance.User.GetResource("ProgressiveJackpotEventAmount").Count;
        string slotName = m_slotConfig.Name;

        JackpotMachine jackpotMachineModifier = GameEventManager.Instance.GetFirstJackpotFeatureModifierByMachine(slotName);
        // Scaling applies only when the modifier has positive min and max amounts and a list of
        // minimum bets, of which the smallest sets the scale.
        if (jackpotMachineModifier != null && jackpotMachineModifier.MinJackpotAmount > 0 && jackpotMachineModifier.MaxJackpotAmount > 0 && jackpotMachineModifier.MinBets != null)
        {
            // The smallest minimum bet sets the scale.
            int minBet = jackpotMachineModifier.MinBets.Min();
            if (UserManager.Instance.User.BetAmount >= minBet && jackpotMachineModifier.IsScaled == true)
            {
                // The multiplier is the bet divided by the minimum bet, truncated: a bet of 500
                // with a minimum of 100 gives 5 times, and 250 gives 2 times.
                int difference = (int) (UserManager.Instance.User.BetAmount / minBet);
                jackpotAmount = jackpotAmount * difference;
            }
        }

        // The amount parameter only decides whether this fallback is used; it is never shown
        // itself.
        if (jackpotAmount <= 0 && amount <= 0)
        {
            jackpotAmount = UserManager.Instance.User.GetJackpot(slotName, "GrandJackpot", 0d);
        }
        
        UpdateJackpot(jackpotAmount);

        if (RainVFX != null)
        {
            RainVFX.SetActive(true);
        }
        
        CollectButton.transform.position = Vector3.zero;
        CollectButton.gameObject.SetActive(true);
        // Called later from OnClicked, not when the tween ends, while the button exists.
        m_onCollectClickAction = onComplete;

        m_sound.Play(Sound.Jackpot, false, 0);
        m_sound.Play(Sound.Achievement, false, 0);

        if (WinLights != null)
        {
            WinLights.SetActive(true);
        }

        // Local copy captured by the tween callback below.
        tk2dUIItem collectBtn = CollectButton;

        HOTween.To(transform, 0.5f,
            new TweenParms()
                .Prop("localPosition", RewardTweenEnd.localPosition)
                .Ease(EaseType.EaseInSine)
                .OnComplete(() => {
                // With a collect button, completion is left to the button press; onComplete is
                // called directly here only when there is no button.
                if (collectBtn != null)
                {
                    if (m_ui != null)
                    {
                        m_ui.ShowModalBG();
                    }
                    HOTween.To(collectBtn.transform, 0.5f,
                        new TweenParms()
                            .Prop("localPosition", m_collectButtonEndPostion)
                            .Ease(EaseType.EaseInSine));
                }
                else if (onComplete != null)
                {
                    onComplete();
                }
            })
         );
    }

    public void HideProgressiveJackpotWin(System.Action onComplete)
    {
        m_sound.Play(Sound.Jackpot, false, 2);

        if (WinLights != null)
        {
            WinLights.SetActive(false);
        }

        HOTween.To(transform, 0.5f,
            new TweenParms()
                .Prop("localPosition", RewardTweenStart.localPosition)
                .Ease(EaseType.EaseOutSine)
                .OnComplete(() => {
                    // The rain effect is hidden only when a callback is given.
                    if (onComplete != null)
                    {
                        if (RainVFX != null)
                        {
                            RainVFX.SetActive(false);
                        }
                        onComplete();
                    }
                })
         );
    }

    void OnClicked()
    {
        Sequence sequence = new Sequence();
        float interval = 0.75f;
        float duration = 0;
        // One sound per 0.75 seconds until the drain time is covered: a time of 2 runs at 0, 0.75
        // and 1.5, which is three sounds.
        while (JACKPOT_DRAIN_TIME > duration)
        {
            sequence.AppendCallback(() =>
            {
                m_sound.Play(Sound.Jackpot, false, 3);
            });
            sequence.AppendInterval(interval);
            duration += interval;
        }
        sequence.Play();

        CollectButton.gameObject.SetActive(false);

        if (m_onCollectClickAction != null)
        {
            m_onCollectClickAction();
        }

        if (RainVFX != null)
        {
            RainVFX.SetActive(false);
        }

        StatsManager.Instance.QuickEvent("Jackpot_Collect_Button_Pressed", false);
    }

    /// <summary>
    /// The collect button is always hidden here; only ShowProgressiveJackpotWin shows it again.
    /// </summary>
    public void SetActive(bool isProgessiveEnabled)
    {
        gameObject.SetActive(isProgessiveEnabled);

        if (CollectButton != null)
        {
            CollectButton.gameObject.SetActive(false);
        }

        if (ShowBestSelectButton != null)
        {
            ShowBestSelectButton.gameObject.SetActive(isProgessiveEnabled);
        }
    }
}

/*
 * Runs the lobby's timed bonus collect button. OnEnable starts BuildCollectionTimer, which shows a
 * countdown until DailyBonusMinuteDuration minutes have passed since the user's last collection,
 * then gives the button its ready look. A click after that window grants the bonus through the
 * user, adds a VIP-tier top-up, saves, plays coin and fly-up text effects, logs stats and restarts
 * the timer. In VideoUI mode the separate BonusButton is hidden and shown instead of recoloring
 * and bouncing the collect button.
 */
using UnityEngine;
using System;
using Engine;
using Holoville.HOTween;
using System.Collections;
using System.Collections.Generic;

public class DailyBonusLobbyLogic : MonoBehaviour
{
    public DooberEmitter CoinEmitter;
    public tk2dUIItem CollectButton;
	public tk2dUIItem WatchButton;
    public FlyupText FlyupTextPrefab;
    public GameObject BonusButton = null;
	public tk2dTextMesh NextBonusInText;
	public tk2dTextMesh CollectText;
	public tk2dTextMesh BonusText;

    /// <summary>
    /// Chooses between showing and hiding BonusButton and the gray-to-green recolor with a bounce
    /// loop.
    /// </summary>
    public bool VideoUI = false;

    private UILogic UI { get; set; }

    /// <summary>
    /// The bounce loop running on the ready button; it is killed and reset at the start of each
    /// timer run.
    /// </summary>
    private Sequence CollectionButtonLoop { get; set; }

    void Start()
    {
        UI = FindObjectOfType<UILogic>();
        CollectButton.OnClick += CollectButton_OnClick;
    }

    void OnEnable()
    {
		StartCoroutine(BuildCollectionTimer());
    }

    void OnDestroy()
    {
        CollectButton.OnClick -= CollectButton_OnClick;
    }

    private void CollectButton_OnClick()
    {
        User user = UserManager.Instance.User;
		Debug.Log(" 11111 collection button onclick");
        // Collection happens only after more than DailyBonusMinuteDuration minutes since
        // LastCollection, the same window the timer waits out.
        if (DateTime.Now - user.LastCollection > TimeSpan.FromMinutes(user.DailyBonusMinuteDuration))
        {
        Debug.Log(" 22222 collection button onclick inside if");
            // Saved right away, then the timer is restarted to count down the next window.
            Resource resource = user.CollectBonus();
            UserManager.Instance.Save(true);

            StartCoroutine(BuildCollectionTimer());

            // A null resource skips all effects, stats and the VIP top-up.
            if (resource != null)
            {
            Debug.Log(" 33333 collection button onclick inside if");

                SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip, 1f, 0f, -1, null);

				StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "dailyBonus", resource.Count);
				StatsManager.Instance.LogEvent("collectDailyBonus",
					new Dictionary<string, object>()
					{
						{ "playerLevel", user.Level.LevelNum.ToString() },
						{ "credits", resource.Count.ToString() }
					}, false, 0L, true, 0d);

				if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
				{
					PivStatManager.Instance.LogEvent(PivSubmoment.gameplay.ToString(), PivSubmoment.collect_bonus.ToString(),
					new Dictionary<string, object>()
					{
						{ PivParameter.domain.ToString(), PivDomain.lobby.ToString()},
						{ PivParameter.kingdom.ToString(), PivKingdom.daily.ToString()},
						{ PivParameter.value1.ToString(), resource.Count},
						{ PivParameter.value5.ToString(), UserManager.Instance.User.Credits},
					});
				}

				if (CoinEmitter != null)
                {
                    CoinEmitter.Emit(60, 3f, Rect.MinMaxRect(-50, 100f, 50, 40f));
                }

                double creditBuff = user.DailyBonusCreditBuff;
                // resource.Count includes the buff, so subtracting it leaves the base amount shown
                // in the first fly-up.
                double creditBase = resource.Count - creditBuff;

                // Always show the base credit

                FlyupText FlyupBasePrefab = Instantiate(FlyupTextPrefab, Vector3.zero, Quaternion.identity) as FlyupText;

                if (FlyupBasePrefab != null)
                {
                    FlyupBasePrefab.Fire("+" + creditBase + " Credits", new Vector3(240.0954f, -164.8704f, 412f));
                }

                VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();
                VIPTier vipTier = vipConfig.Tiers[user.GetVIPTierIndex(vipConfig.Tiers)];
                // The VIP top-up is the base times the tier's DailyBonusPercent, rounded. A base
                // of 1000 at 0.1 gives 100 extra credits, which are added and saved separately
                // from the bonus itself.
                double vipCollectionCount = Math.Round(creditBase * vipTier.DailyBonusPercent);

                user.Credits += vipCollectionCount;
                UserManager.Instance.Save(true);

                // The second fly-up combines the existing buff with the VIP top-up; a buff of 50
                // plus the 100 above reads "+150 Bonus".
                creditBuff += vipCollectionCount;

                if (creditBuff > 0)
                {
                    FlyupText FlyupBuffPrefab = Instantiate(FlyupTextPrefab, Vector3.zero, Quaternion.identity) as FlyupText;

                    FlyupBuffPrefab.Fire("+" + creditBuff + " Bonus", new Vector3(240.0954f, -140f, 412f));
                }

                // Win points are granted when the balance minus the collected amount is below the
                // level's LowBalanceThreshold0.
                if (user.Credits - resource.Count < user.Level.LowBalanceThreshold0)
                {
                    user.GrantWinPoints(user.Level.WinPointsOnCollect);
                }

                ChallengeManager.Instance.OnCollectHourly(UI);

				if (UI != null && UI.CurrentSlotMachineUI != null)
				{
					UI.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false /*animate*/, false/*fireBurst*/);
				}
            }
        }
    }

    private IEnumerator BuildCollectionTimer()
    {
        if (VideoUI)
        {
            if (BonusButton != null)
            {
                BonusButton.gameObject.SetActive(false);
            }
        }
        else
        {
            CollectButton.GetComponentInChildren<tk2dSlicedSprite>().SetSprite("ui_button_chrome_gray");
        }
		NextBonusInText.gameObject.SetActive(true);
		CollectText.gameObject.SetActive(false);
		BonusText.gameObject.SetActive(false);

        // Stops any earlier bounce loop and puts the button back at its rest scale and position
        // before the countdown.
        if (CollectionButtonLoop != null)
        {
            CollectionButtonLoop.Kill();
            CollectionButtonLoop = null;

            CollectButton.transform.localScale = Vector3.one;
            CollectButton.transform.localPosition = new Vector3(5.443512f, -6.63501f, 0f);
        }

        User user = UserManager.Instance.User;

        // Wait until collection button is available
        while (DateTime.Now - user.LastCollection < TimeSpan.FromMinutes(user.DailyBonusMinuteDuration))
        {
            // Time left in the window. The format skips argument 0 (hours), so 12 min 7 s shows as
            // 12:07.
            TimeSpan remaining = TimeSpan.FromMinutes(user.DailyBonusMinuteDuration) - (DateTime.Now - user.LastCollection);

			WatchButton.gameObject.SetActive(false);
			CollectButton.gameObject.SetActive(true);
            CollectButton.GetComponentInChildren<tk2dTextMesh>().text = string.Format("{1:00}:{2:00}", remaining.Hours, remaining.Minutes, remaining.Seconds);
            CollectButton.GetComponentInChildren<tk2dTextMesh>().Commit();
            // Refreshes once a second, and the loop ends as soon as the elapsed time reaches the
            // window.
            yield return new WaitForSeconds(1);
        }

		WatchButton.gameObject.SetActive(false);
        CollectButton.gameObject.SetActive(true);

        if (VideoUI)
        {
            if(BonusButton != null)
            {
                BonusButton.gameObject.SetActive(true);
            }
        }
        else
        {
            CollectButton.GetComponentInChildren<tk2dSlicedSprite>().SetSprite("ui_button_chrome_green");

            // Loops(-1) repeats forever. Each cycle is a relative 15-unit rise over 0.3 s, a
            // 15-unit bounce back over 0.5 s and a 1 s pause, so every cycle ends where it began.
            CollectionButtonLoop = new Sequence(new SequenceParms()
            .Loops(-1)); // donotlocalize
            CollectionButtonLoop.Append(HOTween.To(CollectButton.transform, 0.3f, new TweenParms().Prop("localPosition", new Vector3(0f, 15f, 0f), true).Ease(EaseType.EaseOutQuad))); // donotlocalize
            CollectionButtonLoop.Append(HOTween.To(CollectButton.transform, 0.5f, new TweenParms().Prop("localPosition", new Vector3(0f, -15f, 0f), true).Ease(EaseType.EaseOutBounce))); // donotlocalize
            CollectionButtonLoop.AppendInterval(1);
            CollectionButtonLoop.Play();
        }

        CollectButton.GetComponentInChildren<tk2dTextMesh>().text = String.Empty;
        CollectButton.GetComponentInChildren<tk2dTextMesh>().Commit();
		NextBonusInText.gameObject.SetActive(false);
		CollectText.gameObject.SetActive(true);
		BonusText.gameObject.SetActive(true);

		yield return null;
    }
}

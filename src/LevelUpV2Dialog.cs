/*
 * Shows the level-up reward dialog: Init picks one reward type for the new level, fills the reward
 * and level texts and shows or hides the VIP row, and Open then plays the entrance animation and
 * sound. Init has to run before Open, because Open reads the ShowingVIP flag that Init sets. The
 * OK, Close and go-to-machine buttons all lead to OnClose. OnClose removes any VIP toaster that
 * Open scheduled or showed, then closes the dialog, with or without a shrink animation.
 */
using Engine;
using Holoville.HOTween;
using System;
using System.Linq;
using UnityEngine;

public class LevelUpV2Dialog : DialogView
{
    public tk2dSprite LevelImage;
    public tk2dTextMesh LevelText;
    public tk2dUIItem OKButton;
    public tk2dUIItem GotoMachineButton;
    public tk2dUIItem CloseButton;

    public tk2dSprite FlairTL;
    public tk2dSprite FlairTR;
    public tk2dSprite FlairBL;
    public tk2dSprite FlairBR;

    public GameObject RewardObject;
    public tk2dSprite RewardImage;
    public tk2dTextMesh RewardTitle;
    public tk2dTextMesh RewardText;
    public tk2dTextMesh RewardTextMiddle;

    public GameObject VIPRewardObject;
    public tk2dTextMesh VIPRewardText;

    /// <summary>
    /// Toaster that the VIP tween's completion callback shows; OnClose dismisses it if it exists.
    /// </summary>
    private Assets.SlotMachineLogic.ToasterConfig VIPToaster;
    /// <summary>
    /// Delay tween that leads to the VIP toaster; OnClose kills it so the toaster cannot appear
    /// after the dialog has gone.
    /// </summary>
    private Tweener VIPToasterTween;

    /// <summary>
    /// Set by Init when the level grants VIP points; Open and Init's final layout step both read
    /// it.
    /// </summary>
    private bool ShowingVIP;

    public event EventHandler OnComplete;
    public event EventHandler OnGotoMap;

    void Start()
    {
        OKButton.OnClick += OKButton_OnClick;
        GotoMachineButton.OnClick += GotoMachineButton_OnClick;
        // The Close button shares the OK handler, so it also raises OnComplete before closing.
        CloseButton.OnClick += OKButton_OnClick;
    }

    public override void Open()
    {
        base.Open();

        // Each corner flair starts at the given offset and slides back to its placed position
        // after a 0.5s delay, so the flairs land after the pop-in has started.
        HOTween.From(FlairTL.transform, 0.35f, new TweenParms().Prop("localPosition", new Vector3(-70, 75, 0)).Delay(0.5f));
        HOTween.From(FlairTR.transform, 0.35f, new TweenParms().Prop("localPosition", new Vector3(70, 75, 0)).Delay(0.5f));
        HOTween.From(FlairBL.transform, 0.35f, new TweenParms().Prop("localPosition", new Vector3(-112, 75, -1)).Delay(0.5f));
        HOTween.From(FlairBR.transform, 0.35f, new TweenParms().Prop("localPosition", new Vector3(112, 75, -1)).Delay(0.5f));

        HOTween.From(LevelImage.transform, 0.75f, new TweenParms().Prop("localScale", new Vector3(0f, 0f, 0f)).Delay(0.5f).Ease(EaseType.EaseOutBounce));
        // The whole dialog bounces up from 30% scale, while the level badge above grows from zero
        // after the same 0.5s delay.
        HOTween.From(transform, 0.75f, new TweenParms().Prop("localScale", new Vector3(0.3f, 0.3f, 0.3f)).Ease(EaseType.EaseOutBounce));
		AudioClip levelUpSound = Resources.Load<AudioClip>("Audio/LevelUp");
		if(levelUpSound != null)
		{
			SlotsAudioManager.Instance.Play(
				levelUpSound,
				1.0f,
				0f,
				levelUpSound.length,
				null
				);
		}

        if(ShowingVIP)
        {

            // The tween moves the OK button by a millionth of a unit, which cannot be seen, so it
            // acts as a 1.4s timer whose completion shows a VIP toaster that stays up until it is
            // dismissed.
            VIPToasterTween = HOTween.From(OKButton.transform, 1.4f, new TweenParms().Prop("localPosition", OKButton.transform.localPosition + new Vector3(0.000001f, 0f, 0f) ).OnComplete(() => { 
               
                UILogic UI = (UILogic)FindObjectOfType(typeof(UILogic));
                VIPToaster = UI.ShowVIPToaster(new Assets.SlotMachineLogic.ToasterConfig { IgnoreDuration = true});

            }));
        }
    }

    public event Action OnGotoNewMachine;
    private void GotoMachineButton_OnClick()
    {
        // The dialog closes at once, with no shrink, and OnComplete is not raised on this path,
        // only OnGotoNewMachine.
        OnClose(false);
        if (OnGotoNewMachine != null)
        {
            OnGotoNewMachine();
        }
    }

    private void OKButton_OnClick()
    {
        // OnComplete fires before the close animation starts, so listeners run while the dialog is
        // still visible.
        if(OnComplete != null)
        {
            OnComplete(this, EventArgs.Empty);
        }
        OnClose();
    }

    /// <summary>
    /// Tears down the VIP toaster first in both modes. With animate the dialog shrinks to zero over
    /// 0.25s and Close runs when that tween completes; without it Close runs at once.
    /// </summary>
    public void OnClose(bool animate = true)
    {
        UILogic UI = (UILogic)FindObjectOfType(typeof(UILogic));

        if(VIPToasterTween != null)
        {
            VIPToasterTween.Kill();
        }
        if(VIPToaster != null)
        {
            UI.Toaster.DismissToaster(VIPToaster);
        }

        if(animate)
        {
            HOTween.To(transform, 0.25f, new TweenParms().Prop("localScale", new Vector3(0f, 0f, 0f)).OnComplete(() => {
                Close();
            }));
        }
        else
        {
            Close();
        }
    }

    public void Init(Level newLevel, bool hasNewBet, double newBet)
    {
        //by default, gone from prefab.
        GotoMachineButton.gameObject.SetActive(false);
        CloseButton.gameObject.SetActive(false);

        //SHOW SPECIALS
        var dialogType = newLevel.DialogType;
        // NewMachine falls back to Credits when no lobby item has this level number, the item is
        // named ComingSoon, or the NoNewMachineButton experiment equals 1. Bet falls back to
        // Credits when the level brings no new bet.
        if(newLevel.DialogType == "NewMachine"){
            var mlobby = ConfigManager.Instance.LobbyLayout.Find((Engine.LobbyItem m) => {
                return m.Level == newLevel.LevelNum;
            });
            if (mlobby == null || mlobby.Name == "ComingSoon" || UserManager.Instance.GetExperiment("NoNewMachineButton") == 1) {
                dialogType = "Credits";
            }
        } else if( (newLevel.DialogType == "Bet") && !hasNewBet ){
                dialogType = "Credits";
        }

        //Calculates the percent, this is to determine how much a XP gain has been already buffed
        var lastLevel = GameConfig.Instance.Levels.Find( (Level l) => { return l.LevelNum == newLevel.LevelNum -1; } );

        // Any dialog type not listed here leaves the reward sprite and texts as the prefab set
        // them.
        switch (dialogType)
        {
            case "Credits":
                RewardImage.SetSprite("Icon-Credits");
                RewardTextMiddle.text = "+" + newLevel.CreditGrant.ToString("n0") + " Credits";
                RewardTitle.text = string.Empty;
                RewardText.text = string.Empty;
                break;
            case "Bet":
                RewardImage.SetSprite("Icon-More-Credits");
                RewardTextMiddle.text = "Max Bet increased to " + newBet.ToString("n0") + "!";
                RewardTitle.text = string.Empty;
                RewardText.text = string.Empty;
                break;
            case "XP":
                var previousXPbuff = (double)((double)lastLevel.ExpSpinMultiplier);
                var currentXPbuff = (double)((double)newLevel.ExpSpinMultiplier);
                // Shows the increase as a whole percent, rounded down. For example, a multiplier
                // going from 2 to 2.5 gives (2.5/2 - 1) * 100 = 25, so the text reads "25% more
                // Diamonds".
                var percentXP = Math.Floor((currentXPbuff / previousXPbuff -1) * 100);

                RewardImage.SetSprite("Icon-More-Gems");
                RewardTextMiddle.text = "Bets yield " + percentXP + "% more Diamonds!";
                RewardTitle.text = string.Empty;
                RewardText.text = string.Empty;
            break;
            case "DailyBonus":
                RewardImage.SetSprite("Icon-Bigger-Bonus");
                RewardTextMiddle.text = "Daily Bonus increased to " + newLevel.DailyBonus.ToString("n0") + " Credits";
                RewardTitle.text = string.Empty;
                RewardText.text = string.Empty;
                break;
            case "NewMachine":
                //SHOW NEW MACHINE on BUTTON: unlocked! and select ONLY...
                LobbyItem lobby = ConfigManager.Instance.LobbyLayout.Find((LobbyItem m) => { return m.Level == newLevel.LevelNum; });
              
                RewardImage.SetSprite("Icon-New-Machine");
                RewardTextMiddle.text = "New machine unlocked!";
                RewardTitle.text = string.Empty;
                RewardText.text = string.Empty;

                // With a matching lobby item, the single OK button is swapped for the
                // go-to-machine and close buttons.
                if (lobby != null) {
                    GotoMachineButton.gameObject.SetActive(true);
                    CloseButton.gameObject.SetActive(true);
                    OKButton.gameObject.SetActive(false);
                }
            break;
        }

        //To Refresh
        RewardText.Commit();
        LevelText.text = newLevel.LevelNum.ToString();
        LevelText.Commit();
        //END SPECIALS

        //VIP POINTS
        if(VIPRewardObject != null && VIPRewardText != null)
        {
            // Shows the VIP row only when a VIP points entry exists for exactly this level number.
            Engine.Config.VIPPointsConfig vipConfig = GameConfig.Instance.VIPPoints.FirstOrDefault(p => p.Level == newLevel.LevelNum);

            if(vipConfig != null)
            {
                VIPRewardText.text = string.Format("+{0} VIP Points", vipConfig.Points);

                VIPRewardObject.SetActive(true);
                ShowingVIP = true;
            }
            else
            {
                VIPRewardObject.SetActive(false);
            }
        }

        //INIT REWARDVIEW BASED ON VIP :
        if(!ShowingVIP)
        {
            // With no VIP row shown, the reward block is moved 25 local units down from its
            // current position.
            RewardObject.transform.localPosition = new Vector3(RewardObject.transform.localPosition.x, RewardObject.transform.localPosition.y - 25, RewardObject.transform.localPosition.z);
        }
    }
}

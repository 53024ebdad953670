/*
 * Runs the bottom control strip of a slot machine screen: spin, bet, info text, win display,
 * autospin and turbo toggles, timed and daily challenge panels, VIP chat and inbox buttons.
 * InitOverrideUI must run first, since it finds the scene's UILogic, stores the machine-specific
 * UI, optionally reskins art from the builder's sprite collection and subscribes button events to
 * both. After that, game code pushes state in through the public Update, Show and Set methods.
 * SetSpinButtonState swaps spin button visuals and sets the lock that the autospin checkbox
 * handler reads. Challenge panel changes call ShiftSlotMachine so the machine root can re-layout,
 * and a coroutine polls the mailbox every 30 seconds to refresh the inbox badge.
 */
using UnityEngine;
using System;
using Holoville.HOTween;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Base for per-machine bottom bars; the virtual no-op methods near the end are hooks that
/// subclasses override for win boxes, credit animations, machine scaling and win animations.
/// </summary>
public class BaseBottomUI : MonoBehaviour
{
	#region Local_Members
	//Inspector
	[Header("UI")]
	public string m_defaultInfoDesc = "Have Fun!";
	
	[Header("UI ELEMENTS")]
	//INTERACTABLE ITEMS
	public tk2dUIItem SpinButton           = null;
	public tk2dUIItem InfoButton           = null;
	public tk2dTextMesh InfoText           = null;
	public tk2dUIItem BetAddButton         = null;
	public tk2dUIItem BetSubtractButton    = null;
	public tk2dTextMesh BetDisplay         = null;
	public tk2dTextMesh WinDisplay         = null;
	public GameObject AutoSpinContainer    = null;
	public tk2dUIItem AutoSpinCheckbox     = null;
	public GameObject AutoSpinCheck        = null;
	public GameObject TurboSpinContainer   = null;
	public tk2dUIItem TurboSpinCheckbox    = null;
	public GameObject TurboSpinCheck       = null;
	public tk2dUIItem VIPChatButton		   = null;
	public GameObject VIPChatButtonNotif   = null;
	public tk2dTextMesh VIPChatButtonNotifText   = null;
	public tk2dUIItem InboxButton          = null;
	public UIBadge InboxBadge          = null;
	public tk2dTextMesh FreeSpinButtonCounterText = null;
	
	//STATIC ART
	[Header("ART")]
	public tk2dSprite BGArt                = null;
	public tk2dSlicedSprite BetAddArt      = null;
	public tk2dSprite BetAddIconArt        = null;
	public tk2dSlicedSprite BetSubArt      = null;
	public tk2dSprite BetSubIconArt        = null;
	public tk2dSlicedSprite InfoButtonArt  = null;
	public tk2dSlicedSprite SpinButtonArt  = null;
	public tk2dSlicedSprite SpinButtonArtAutospin  = null;
	public tk2dSprite SpinButtonIconArt    = null;
	public tk2dSprite SpinButtonIconArtAutospin    = null;
	public tk2dTextMesh SpinButtonAutospinText    = null;
	public tk2dSlicedSprite AutoSpinButtonArt     = null;
	public tk2dSprite AutoSpinButtonIconArt       = null;
	public tk2dSlicedSprite TurboSpinButtonArt     = null;
	public tk2dSprite TurboSpinButtonIconArt       = null;
	public tk2dSlicedSprite TimedChallegeBG = null;
	public tk2dSlicedSprite TimedChallegeButton = null;
	public tk2dSlicedSprite TimedChallegeBar = null;
	public tk2dSlicedSprite TimedChallegeGlow = null;
	public tk2dSlicedSprite DailyChallegeBG = null;
	public tk2dSlicedSprite DailyChallegeButton = null;

	//CHALLENGE UI
	[Header("TIMED CHALLENGES")]
    public GameObject ChallengeContainer = null;
    public tk2dUIItem ChallengeUI = null;
    public GameObject ChallengeProgressBar                         = null;
    public tk2dTextMesh ChallengeProgressPercent                   = null;
    public tk2dTextMesh ChallengeIneligibleText                    = null;
    public tk2dSlicedSprite ChallengeProgressSprite                = null;
    public tk2dSlicedSprite ChallengeProgressGlow                  = null;
    /// <summary>
    /// Full size of the progress fill sprite, captured once in InitOverrideUI before any progress
    /// is shown; SetChallengeProgress scales its width from this, and it stays zero when no sprite
    /// is assigned, which turns resizing off.
    /// </summary>
    protected Vector2 ChallengeProgressBarDimensions;
    protected double ChallengeGoal;
    
    [Header("DAILY CHALLENGES")]
    public GameObject DailyChallengeContainer = null;
	public tk2dUIItem DailyChallenge = null;
	public tk2dTextMesh DailyChallengeCompleted = null;
	public tk2dTextMesh DailyChallengeTotal = null;
	public tk2dTextMesh DailyChallengeMinBet = null;
	public bool DisablePopUpTextDuringFreespin                     = false; //pop-up text always penetrated the static middleground text. Setting this to true turns off pop-up text during freespin, replaced with static text
    
    //MISC
    protected UILogic brl = null;
    protected BaseMachineSpecificUI BaseUI;
    /// <summary>
    /// Set true only by the "freespin" button state; while true, clicks on the autospin checkbox
    /// neither toggle the check nor start or stop autospin.
    /// </summary>
    private  bool m_lockAutoSpin = false;
    private const float m_infoTextScaleSmaller = 0.1f;
    #endregion
    
    #region Unity_Functions
    /// <summary>
    /// Both brl and BaseUI are assigned before any event subscription because the delegates below
    /// bind their methods at subscription time. Call this once, because each call adds another copy
    /// of every handler.
    /// </summary>
    public virtual void InitOverrideUI(BaseMachineSpecificUI baseUI, string infoText, GenericMachineBuilder builder = null)
	{   
        //==================================================
        //Init UI Variables
        //==================================================
        brl = FindObjectOfType<UILogic>();
        BaseUI = baseUI;
        // With no builder, or a builder whose collection is null, the inspector-assigned art is
        // kept; with a collection, every art field below must be assigned, since none is
        // null-checked.
        if (builder != null) {
            tk2dSpriteCollectionData uiSpriteCollectionData = builder.MachineData.UISpriteCollectionData;
            if (uiSpriteCollectionData != null) {
                BGArt.SetSprite(uiSpriteCollectionData, "BG");
                BetAddArt.SetSprite(uiSpriteCollectionData, "button_rectangle_other");
                BetAddIconArt.SetSprite(uiSpriteCollectionData, "icon_bet_up");
                BetSubArt.SetSprite(uiSpriteCollectionData, "button_rectangle_other");
                BetSubIconArt.SetSprite(uiSpriteCollectionData, "icon_bet_down");
                InfoButtonArt.SetSprite(uiSpriteCollectionData, "button_rectangle_other");
                SpinButtonArt.SetSprite(uiSpriteCollectionData, "button_rectangle_spin");
                SpinButtonIconArt.SetSprite(uiSpriteCollectionData, "text_spin");
                AutoSpinButtonArt.SetSprite(uiSpriteCollectionData, "frame_bevel_dialog");
                AutoSpinButtonIconArt.SetSprite(uiSpriteCollectionData, "icon_check");
                TurboSpinButtonArt.SetSprite(uiSpriteCollectionData, "frame_bevel_dialog");
                TurboSpinButtonIconArt.SetSprite(uiSpriteCollectionData, "icon_check");
                
                TimedChallegeBG.SetSprite(uiSpriteCollectionData, "frame_bevel_dialog");
                TimedChallegeButton.SetSprite(uiSpriteCollectionData, "frame_bevel_dialog");
                TimedChallegeBar.SetSprite(uiSpriteCollectionData, "progressbar_fill");
                TimedChallegeGlow.SetSprite(uiSpriteCollectionData, "progressbar_glow");

                DailyChallegeBG.SetSprite(uiSpriteCollectionData, "frame_bevel_dialog");
                DailyChallegeButton.SetSprite(uiSpriteCollectionData, "frame_bevel_dialog");
            }
        }
        
        //==================================================
        //Init Delegates
        //==================================================

        //SPIN BUTTON
		if (SpinButton != null) {
			// Down and up events go to UILogic first and then to the machine UI, in the order they
			// are subscribed.
			SpinButton.OnDown += brl.UISpin_Down;
			SpinButton.OnDown += BaseUI.OnSpinDown;
			SpinButton.OnUp += brl.UISpin_Up;
			SpinButton.OnUp += BaseUI.OnSpinUp;
		}

        //OVERRIDE
        if (SpinButtonAutospinText != null) { SpinButtonAutospinText.gameObject.SetActive(false); }
			
		//INFO BUTTON
		if (InfoButton != null) InfoButton.OnUp += brl.ShowHelpDialog;					
	   
		//BET BUTTONS
		if (BetAddButton != null) BetAddButton.OnDown += brl.UIAddBet;
		if (BetSubtractButton != null) BetSubtractButton.OnDown += brl.UISubBet;

        if (InboxButton != null) {
            // Only an experiment value of exactly 1 shows the inbox; any other value hides the
            // button and never starts badge polling.
            if (UserManager.Instance.GetExperiment("Mailbox") == 1) {
                InboxButton.gameObject.SetActive(true);
                InboxButton.OnClick += InboxButton_OnClick;
                if (InboxBadge != null) {
                    // The badge is handed to MailboxManager and hidden before the polling
                    // coroutine starts, so it stays empty until the first mail response arrives.
                    MailboxManager.Instance.InboxBadge = InboxBadge;
                    InboxBadge.Hide();
                    StartCoroutine(CheckUpdateInboxBadge());
                }
            } else {
                InboxButton.gameObject.SetActive(false);
            }
        }

        //==================================================

        //UI
        m_origialInfoTextScale = InfoText.scale.x;
        // A null or empty argument falls back to whatever text the mesh already shows from the
        // scene.
        if(string.IsNullOrEmpty(infoText)){
            infoText = InfoText.text;
        }
        
		UpdateInfoText(infoText);
		UpdateWinDisplay("0");
		UpdateBetDisplay(Util.CreditFormat(UserManager.Instance.User.BetAmount, false, false, Util.DecimalFormat.NoDecimals, false));

        
        //==================================================

        //CHALLENGE UI
        if (ChallengeContainer != null) {

            //do not activate the UI until we know there's challenge data

            if (ChallengeUI != null) { 
                ChallengeUI.OnClick  +=   ChallengeUI_OnClick;
                ChallengeUI.gameObject.SetActive(false);
            }

            if (ChallengeProgressSprite != null) {
                // Stores the full-width size before any progress update shrinks the sprite.
                ChallengeProgressBarDimensions = ChallengeProgressSprite.dimensions;
            }
            
            ChallengeContainer.gameObject.SetActive(false);  //challenges always start innactive until we know we have a current challenge

        }

        //DAILY CHALLENGES
        if (DailyChallengeContainer != null) {
            if (DailyChallenge != null) {
                DailyChallenge.OnClick += DailyChallengeOnClick;
            }
            DailyChallengeContainer.gameObject.SetActive(false);  //challenges always start innactive until we know we have a current challenge
        }

        //SHIFT SLOT MACHINE
        ShiftSlotMachine(false);
        
        if (TurboSpinContainer != null)
        {
            TurboSpinContainer.gameObject.SetActive(false);
        }
        
        //ENABLE AUTOSPIN
		if (AutoSpinCheckbox != null) {
			// AutoSpinCheck has to be assigned whenever AutoSpinCheckbox is, because it is used
			// here without a check.
			AutoSpinCheck.SetActive(false);
			// The checkbox also fires the spin down and up handlers, so a press acts as a spin
			// press; the toggle handler is subscribed first and runs before them.
			AutoSpinCheckbox.OnDown    += AutoSpinCheckbox_OnClick;
			AutoSpinCheckbox.OnDown    += brl.UISpin_Down;
			AutoSpinCheckbox.OnDown    += BaseUI.OnSpinDown;
			AutoSpinCheckbox.OnUp      += brl.UISpin_Up;
			AutoSpinCheckbox.OnUp      += BaseUI.OnSpinUp;
		}
		
        //OVERRIDE
        if (SpinButtonIconArtAutospin != null) SpinButtonIconArtAutospin.gameObject.SetActive(false);
        if (SpinButtonArtAutospin != null) SpinButtonArtAutospin.gameObject.SetActive(false);
        
        // Keeps the resolved text, including the fallback taken from the mesh.
        m_defaultInfoDesc = infoText;

        //==================================================
        //Chat
        //==================================================
        if (ChatManager.Instance.IsActive())
        {
            if (VIPChatButton != null)
            {
                VIPChatButton.gameObject.SetActive(true);
                VIPChatButton.OnClick += VIPChatOnClick;
            }
            if (VIPChatButtonNotif != null)
            {
                VIPChatButtonNotif.SetActive(false);
                // Unread-count changes from ChatManager refresh the notification badge for as long
                // as this object is subscribed.
                ChatManager.Instance.OnMessageCountChanged += OnNewChatMessage;
            }
            // Called once with null arguments to show the current unread count right away; the
            // handler ignores both arguments.
            OnNewChatMessage(null, null);
        }
        else
        {
            if (VIPChatButton != null)
                VIPChatButton.gameObject.SetActive(false);
        }
        //==================================================
    }
	
    #endregion
    
    #region InfoText_Functions
	//----------------------------------------------------------------
	//InfoText_Functions
	//----------------------------------------------------------------
	
	//Info Text
	private float m_origialInfoTextScale { get; set; }
	private string m_defaultInfoText { get; set;}
	
	/// <summary>
	/// The text is also stored as the default that the "default" and "autospin" spin states
	/// restore. For example, 21 characters draw at 0.9 of the original scale and 20 characters at
	/// full scale; a null text throws on Length.
	/// </summary>
	public void UpdateInfoText(string text){
		InfoText.text = m_defaultInfoText = text;
        if(text.Length > 20){
            // The z scale is set to 0 in both branches.
            InfoText.scale = new Vector3(m_origialInfoTextScale * 0.9f, m_origialInfoTextScale * 0.9f, 0f);
        }else{
            InfoText.scale = new Vector3(m_origialInfoTextScale, m_origialInfoTextScale, 0f);
        }
	}
	
	public virtual void UpdateBetDisplay(string text)
    {
		BetDisplay.text = text;
	}
    
	public virtual void UpdateWinDisplay(string text)
    {
		// Only the exact string "0" blanks the display; "0.00" or "" are shown as given.
		if(text == "0"){
			WinDisplay.text = string.Empty;
		}else{
			WinDisplay.text = text;
		}
	}
	
	/// <summary>
	/// Empty hooks for subclasses that have a win box; they do nothing here.
	/// </summary>
	public virtual void ResetLastWinBox(){}
	public virtual void LastWinBoxWinnings(){}
    public virtual void LastWinBoxLastPaid(){}
    public virtual void EnterSecondaryMachineUpdateWinBoxLabel(){}
    public virtual void ExitSecondaryMachineUpdateWinBoxLabel(){}
	
	/// <summary>
	/// The check is flipped first, and its new active state decides whether autospin starts or
	/// stops; for example, a hidden check becomes visible and calls SetAutoSpin.
	/// </summary>
	private void AutoSpinCheckbox_OnClick()
	{  
		if(!m_lockAutoSpin){
			AutoSpinCheck.SetActive(!AutoSpinCheck.activeSelf);
			if(AutoSpinCheck.activeSelf){
				brl.SetAutoSpin();
			}else{
				brl.StopAutoSpin();
			}
		}
	}
	
	private void ChallengeUI_OnClick()
	{
        BaseUI.ChallengeUI_OnClick();
    }

    // Challenges
    public void ShowChallengeUI(bool showUI)
    {
        if (ChallengeContainer != null)
        {
            ChallengeContainer.gameObject.SetActive(showUI);

            ChallengeUI.gameObject.SetActive(showUI);
        }

        ShiftSlotMachine(showUI);
    }

    /// <summary>
    /// true shows the bar and percent and hides the ineligible message; false does the reverse and
    /// formats minBet with N0, so 2500 becomes "2,500" in an en-US culture. The three text and bar
    /// fields are used without null checks.
    /// </summary>
    public void ShowChallengeProgress(bool showUI, double minBet = 0d)
    {
        if (ChallengeContainer != null)
        {
            if (showUI)
            {
                if (ChallengeProgressGlow != null) ChallengeProgressGlow.gameObject.SetActive(true);
                ChallengeProgressBar.SetActive(true);
                ChallengeProgressPercent.gameObject.SetActive(true);
                ChallengeIneligibleText.gameObject.SetActive(false);
            }
            else
            {
                ChallengeProgressBar.SetActive(false);
                ChallengeProgressPercent.gameObject.SetActive(false);
                ChallengeIneligibleText.gameObject.SetActive(true);
                ChallengeIneligibleText.text = string.Format("A MINIMUM BET OF {0:N0} IS REQUIRED FOR THE TIMED CHALLENGE", minBet);
            }
        }
    }

    /// <summary>
    /// Only alpha changes; the glow is tinted plain white.
    /// </summary>
    public void SetChallengeGlowAlpha(float value)
    {
        if (ChallengeContainer != null && ChallengeProgressGlow != null) {
            ChallengeProgressGlow.color = new Color(1f, 1f, 1f, value);
        }
    }

    /// <summary>
    /// Expects a fraction; for example 0.456 sets the fill to 0.456 of the stored width and the
    /// label to Floor(45.6) = 45, shown as "45%". Commit pushes the new text to the mesh
    /// immediately.
    /// </summary>
    public void SetChallengeProgress(float percentToCompletion)
    {
        if (ChallengeContainer != null)
        {
            // Skipped when the full dimensions were never captured, which leaves only the label
            // updating.
            if (ChallengeProgressBarDimensions.x > 0)
            {
                ChallengeProgressSprite.dimensions = new Vector2(ChallengeProgressBarDimensions.x * (percentToCompletion), ChallengeProgressBarDimensions.y);
                if (ChallengeProgressGlow != null) ChallengeProgressGlow.dimensions = new Vector2(ChallengeProgressBarDimensions.x * (percentToCompletion), ChallengeProgressBarDimensions.y);
            }

            if (ChallengeProgressPercent != null)
            {
                ChallengeProgressPercent.text = string.Format("{0:N0}%", Math.Floor(percentToCompletion * 100));
                ChallengeProgressPercent.Commit();
            }
        }
    }

	#endregion

	#region DailyChallenge_Functions
	//----------------------------------------------------------------
	//DailyChallenge_Functions
	//----------------------------------------------------------------

	public void UpdateDailyChallenges(int completedDaily, int dailyRequiredNum)
    {
        // Hides the timed panel so that only the daily panel shows. The daily fields are used
        // without null checks; for example, 2 and 5 show "2" and "/5".
        if (ChallengeContainer != null) {
            ChallengeContainer.SetActive(false);
        }
        DailyChallengeContainer.SetActive(true);
        DailyChallengeCompleted.text = completedDaily + "";
        DailyChallengeTotal.text = "/" + dailyRequiredNum;
        ShiftSlotMachine(true);
    }

    /// <summary>
    /// Hiding also restores the no-challenge machine layout, but only when the container exists.
    /// </summary>
    public void HideDailyChallenges()
    {
        if (DailyChallengeContainer != null)
        {
	        DailyChallengeContainer.SetActive(false);
            ShiftSlotMachine(false);
        }
    }

    public void UpdateDailyMinBetText(string text)
    {
        DailyChallengeMinBet.text = text;
    }

	private void DailyChallengeOnClick()
	{
		// Only a ClassicMachineSpecificUI has a daily handler; with any other machine UI the click
		// does nothing.
		if (BaseUI is ClassicMachineSpecificUI)
		{
			(BaseUI as ClassicMachineSpecificUI).DailyChallengeOnClick();
        }
	}
	#endregion

	#region SpinButton_Functions
	//----------------------------------------------------------------
	//SpinButton_Functions
	//----------------------------------------------------------------
	
    //state change
    private void ShiftSlotMachine(bool isChallengeUIActive)
    {
        // Searches the scene on each call; when there is no machine root the call does nothing.
        SimpleMachineRoot Root = FindObjectOfType<SimpleMachineRoot>();
        if (Root != null) {
            Root.AdjustUIForChallenges(isChallengeUIActive);
        }
    }

    /// <summary>
    /// Unrecognised state strings match no case and change nothing. freeSpinText is shown only in
    /// the "freespin" state, when pop-up text is enabled.
    /// </summary>
    public virtual void SetSpinButtonState(string state, string freeSpinText = "", double bet = 0)
    {
        switch (state)
        {
            case "default":
                InfoText.gameObject.SetActive(true);
                InfoText.text = m_defaultInfoText;
                if (SpinButtonAutospinText != null)
                {
                    // The spin icon sits at y 0.005 normally and is raised to 0.025 in freespin to
                    // make room for the autospin text below it.
                    SpinButtonIconArt.transform.localPosition = new Vector3(0.005f, 0.005f, -1.0f);
                    SpinButtonAutospinText.gameObject.SetActive(false);
                }
                if (SpinButtonIconArtAutospin != null)
                {
                    SpinButtonIconArt.gameObject.SetActive(true);
                    SpinButtonIconArtAutospin.gameObject.SetActive(false);
                }
                if (SpinButtonArtAutospin != null)
                {
                    SpinButtonArt.gameObject.SetActive(true);
                    SpinButtonArtAutospin.gameObject.SetActive(false);
                }
                m_lockAutoSpin = false;
                if (AutoSpinCheck != null)
                {
                    AutoSpinCheck.SetActive(false);
                }
                break;
            case "freespin":
                // With the flag set, the info text is hidden rather than popped; only the
                // "default" state sets it active again, and "autospin" does not.
                if (DisablePopUpTextDuringFreespin)
                {
                    InfoText.gameObject.SetActive(false);
                }
                else
                {
                    InfoText.text = freeSpinText + " Free Spin(s)";
                    PopInfoText();
                }
                if (SpinButtonAutospinText != null)
                {
                    SpinButtonIconArt.transform.localPosition = new Vector3(0.005f, 0.025f, -1.0f);
                    SpinButtonAutospinText.gameObject.SetActive(true);
                }
                if (SpinButtonIconArtAutospin != null)
                {
                    SpinButtonIconArt.gameObject.SetActive(false);
                    SpinButtonIconArtAutospin.gameObject.SetActive(true);
                }
                if (SpinButtonArtAutospin != null)
                {
                    SpinButtonArt.gameObject.SetActive(false);
                    SpinButtonArtAutospin.gameObject.SetActive(true);
                }
                // The check is shown but locked, so the player can't toggle autospin during free
                // spins.
                m_lockAutoSpin = true;
                if (AutoSpinCheck != null)
                {
                    AutoSpinCheck.SetActive(true);
                }
                break;
            case "autospin":
                InfoText.text = m_defaultInfoText;
                if (SpinButtonAutospinText != null)
                {
                    SpinButtonIconArt.transform.localPosition = new Vector3(0.005f, 0.005f, -1.0f);
                    SpinButtonAutospinText.gameObject.SetActive(false);
                }
                if (SpinButtonIconArtAutospin != null)
                {
                    SpinButtonIconArt.gameObject.SetActive(false);
                    SpinButtonIconArtAutospin.gameObject.SetActive(true);
                }
                if (SpinButtonArtAutospin != null)
                {
                    SpinButtonArt.gameObject.SetActive(false);
                    SpinButtonArtAutospin.gameObject.SetActive(true);
                }
                // Unlocked so the checkbox can switch autospin off again.
                m_lockAutoSpin = false;
                if (AutoSpinCheck != null)
                {
                    AutoSpinCheck.SetActive(true);
                }
                break;
        }
    }

    /// <summary>
    /// Kept so that a new pop first completes the running one; this snaps position, scale and color
    /// to their end values before they are read, so repeated pops don't start from a mid-tween,
    /// already lifted position.
    /// </summary>
    private Sequence InfoTextSequence { get; set; }
	private void PopInfoText()
	{
		if (InfoTextSequence != null) InfoTextSequence.Complete();
		
		if (InfoText != null)
		{
			//Pop Menu
			float origZ = InfoText.transform.localPosition.z;
			// Lifts the text 0.4 up and lowers its z by 1 for the peak of the pop.
			float tweenedZ = origZ - 1.0f;
			float origY = InfoText.transform.localPosition.y;
			float tweenedY = origY+0.4f;
			
			// A random tilt between -10 and 10 degrees, so each pop leans differently.
			Vector3 startingRotation = new Vector3(0.0f, 0.0f, UnityEngine.Random.Range(-10f, 10f));
			Vector3 origScale = InfoText.scale;
			// Peak scale is 1.3 times the current scale; for example 1 becomes 1.3.
			Vector3 tweenedScale = new Vector3(origScale.x * 1.3f, origScale.y * 1.3f, origScale.z * 1.3f);
			
			// Create a new sequence
			InfoTextSequence = new Sequence();

			// Add the tweens
			var fadeInNeg1AsGreenInSeconds = InfoTextSequence.Append(HOTween.To(InfoText, 0.0f, 
				                                                        new TweenParms().Prop("color", new Color(0.0f, 1.0f, 0.0f, 1.0f))));
			// Insert action to execute at t=0
			var liftWithLocalRotation = InfoTextSequence.Insert(fadeInNeg1AsGreenInSeconds,
				                                                HOTween.To(InfoText.transform, 0.5f, 
				                                                      new TweenParms().Prop("localPosition", new Vector3(InfoText.transform.localPosition.x, tweenedY, tweenedZ))
				                                                                      .Ease(EaseType.EaseOutExpo)));
			
			// Grows to the peak scale over 0.3 seconds, placed at the same sequence time as the
			// lift.
			InfoTextSequence.Insert(fadeInNeg1AsGreenInSeconds,
				                    HOTween.To(InfoText, 0.3f, 
				                          new TweenParms().Prop("scale", tweenedScale)
				                                          .Ease(EaseType.EaseOutExpo)));

			// Tilts to the random angle over 0.5 seconds with an elastic ease, alongside the lift.
			InfoTextSequence.Insert(fadeInNeg1AsGreenInSeconds,
				                    HOTween.To(InfoText.transform, 0.5f, 
				                          new TweenParms().Prop("localRotation", startingRotation)
				                                          .Ease(EaseType.EaseInElastic)));
			
			// Placed at the time returned by the lift insertion; the rotation snaps straight back
			// to zero.
			InfoTextSequence.Insert(liftWithLocalRotation,
				                    HOTween.To(InfoText.transform, 0.0f, 
				                          new TweenParms().Prop("localRotation", new Vector3(0.0f, 0.0f, 0.0f))));
			
			// Shrinks back to the original scale over 0.2 seconds.
			InfoTextSequence.Insert(liftWithLocalRotation,
				                    HOTween.To(InfoText, 0.2f, 
				                          new TweenParms().Prop("scale", origScale)
				                                          .Ease(EaseType.EaseInExpo)));				

			// Drops back to the original y and z over 0.2 seconds and keeps the current x.
			InfoTextSequence.Insert(liftWithLocalRotation,
				                    HOTween.To(InfoText.transform, 0.2f, 
				                          new TweenParms().Prop("localPosition", new Vector3(InfoText.transform.localPosition.x, origY, origZ))
				                                          .Ease(EaseType.EaseInExpo)));

			// The green tint from the first step fades back to white.
			InfoTextSequence.Insert(liftWithLocalRotation,
				                    HOTween.To(InfoText, 0.2f, 
				                          new TweenParms().Prop("color", new Color(1.0f, 1.0f, 1.0f, 1.0f))
				                                          .Ease(EaseType.Linear)));
			
			InfoTextSequence.Play();
		}
	}
    #endregion
    
    /// <summary>
    /// Empty hooks for subclasses that animate credit changes.
    /// </summary>
    public virtual void StartUpdateCreditsAnimations(double amount, bool isSecondaryMachine)
    {
    }
    
    public virtual void StopUpdateCreditsAnimations()
    {
    }

    #region Special_Functions
    //----------------------------------------------------------------
    //Special_Functions
    //----------------------------------------------------------------

    //Machines with adjustments..
    public virtual bool HasSpecificMachineScale()
    {
        // By default there is no machine-specific scale, so the two methods below are not
        // consulted unless a subclass returns true.
        return false;
    }

    //Machines with adjustments..
    public virtual Vector3 GetSpecificMachineScale(SimpleMachineRoot.ScaleOptions scales)
    {
        // Default scale is unchanged, (1, 1, 1).
        return new Vector3(1, 1, 1);
    }

    //Machines with adjustments..
    public virtual Vector3 GetSpecificMachinePosition(SimpleMachineRoot.ScaleOptions scales)
    {
        // Default position offset is zero.
        return new Vector3(0, 0, 0);
    }
    
    //Machines with specific interactions
    public virtual bool HasSpecificWinAnimation()
    {
        // By default no machine-specific win animation is queued.
        return false;
    }
    
    //Machines with specific interactions
    public virtual void AddWinAnimationToQueue(SimpleMachineView view, MachineOperationQueue queue, float pauseTime)
    {
        
    }

    
    private void VIPChatOnClick()
    {
        brl.OpenChatUI();
    }

    /// <summary>
    /// Sender and arguments are unused, so it can be called directly. Any nonzero unread count
    /// shows the badge with that number, and zero hides it; nothing happens unless both badge
    /// objects are assigned.
    /// </summary>
    public void OnNewChatMessage(object sender, EventArgs e)
    {
        if (VIPChatButtonNotif != null & VIPChatButtonNotifText != null)
        {
            if (ChatManager.Instance.GetUnreadCount() != 0)
            {
                VIPChatButtonNotif.SetActive(true);
                VIPChatButtonNotifText.text = ChatManager.Instance.GetUnreadCount().ToString();
            }
            else
            {
                VIPChatButtonNotif.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Passes the click on to the machine-specific UI.
    /// </summary>
    private void InboxButton_OnClick() {
        BaseUI.InboxButton_OnClick();
    }

	//Every 30 seconds we'll check to see if the badge should be updated
    //This is to help mitigate case where master doesn't update (server broke etc.)
    protected IEnumerator CheckUpdateInboxBadge() {
        // The loop ends once the badge is destroyed, for example on a scene change, because
        // Unity's == treats destroyed objects as null.
        while (true) {
            if (InboxBadge == null || InboxBadge.gameObject == null) yield break;  //means scene change

            // No request is sent while a MailboxDialog exists in the scene.
            if (FindObjectOfType<MailboxDialog>() == null) {  //ignore while mailbox is open
                RequestInboxBadgeUpdate();
            }

            // Waits 30 seconds between checks; the first check runs as soon as the coroutine
            // starts.
            yield return new WaitForSeconds(30f);
        }
    }

    /// <summary>
    /// The request is asynchronous; on success the badge shows the number of entries in the
    /// manager's mail list, and no failure callback is given.
    /// </summary>
    public void RequestInboxBadgeUpdate() {
        if (InboxBadge != null && InboxBadge.gameObject != null) {
            MailboxManager.Instance.RequestMail(delegate {
                InboxBadge.Show(MailboxManager.Instance.GetMail().Count);
            }, null);
        }
    }
    #endregion
}

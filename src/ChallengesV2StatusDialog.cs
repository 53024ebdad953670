using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// UI component for viewing challenges or redeeming completed challenges
/// </summary>
public class ChallengesV2StatusDialog : ChallengeDialog
{
  #region UI Objects
  public tk2dUIItem ChallengesTab;    // tab to disable the cover so challenges can be viewed
  public tk2dUIItem BadgeTab;         // tab to disable the cover so badges can be viewed
  public tk2dTextMesh PageText;       // Indicates what page of the 3 pages the player is currently on
  public GameObject TabCover;         // a game object to show/hide when a tab is selected

  [Header("Active Challenge")]
  public GameObject ChallengesPage;                   // container for things on the challenge page, used for hiding
  public List<GameObject> ActiveChallengeItems;       // a parent gameobject used for showing 3 challenges at a time
  public List<tk2dSprite> Icon;                       // icon of the challenge
  public List<tk2dTextMesh> ChallengeTitleText;       // text for the challenge 
  public List<tk2dTextMesh> ChallengePrePrizeText;    // used to display challenges left to complete for "Bundles" style of challenges
  public List<tk2dTextMesh> PrizeText;                // reward text for the challenge
  public List<tk2dTextMesh> DetailText;               // label to show mininum bet or any other criteria
  public List<tk2dTextMesh> DetailTextData;           // label to show mininum bet or any other criteria value
  public List<tk2dTextMesh> StatusText;               // label to show "In Progress" or "Completed" for individual challenges or Completed(n/t)/In Progress(n/t) for "Bundles" 
  public List<tk2dSprite> StatusSprite;               // Used for hiding a sprite that indicates if a challenge is completed or not
  public List<tk2dTextMesh> ChallengeTimeLeftText;    // Used show time left for "Bundle" type challenges
  public tk2dTextMesh BundleReward;                   // reward amount for the "Bundle" of challenges
  public tk2dTextMesh TimeLeftLabel;                  // indicates when the bundle challenges are active until
  public tk2dTextMesh TimeLeftText;                   // time left for the bundle challenges set
  public tk2dTextMesh NoMoreChallengesMessage;        // used to display a message if no active challenges are present
  public List<GameObject> ProgressBar;                // parent GameObject container for the bar and its data
  public List<tk2dTextMesh> BarValueText;             // shows the N/N eg. 5/300 text value of the player's progress towards the challenge
  public List<tk2dSlicedSprite> ColorBarSprite;       // a sprite that slices (and updates dimensions) as needed to represent progress bar
  public List<tk2dSlicedSprite> BlackBarSprite;       // a black sprite background behind the color transparent black green that represents how much progress the user has

  [Header("Badge Page")]
  public GameObject BadgesPage;                       // container for things on the badge page, used for hiding
  public tk2dTextMesh BadgeEarnedText;                // shows how much was earned out of the total available

  public List<tk2dTextMesh> BadgeTitleSet;            // shows the badge goal text (eg. X wins, or X credits)
  public List<tk2dSprite> BadgeIconSet0;              // icon to represent the badge
  public List<tk2dSprite> BadgeIconSet1;
  public List<tk2dSprite> BadgeIconSet2;
  public List<tk2dSprite> BadgeIconSet3;
  public List<tk2dTextMesh> BadgeProgressTextSet0;    // badge progress data along with the tier  
  public List<tk2dTextMesh> BadgeProgressTextSet1;
  public List<tk2dTextMesh> BadgeProgressTextSet2;
  public List<tk2dTextMesh> BadgeProgressTextSet3;
  [Space(10)]
  public tk2dUIItem CloseButton;                      // closes the dialog
  public tk2dUIItem NextButton;                       // shows next page of items
  public tk2dUIItem PrevButton;                       // shows previous page of items
  #endregion

  /// <summary>
  /// Both the challenge and badge pages draw three entries per row set. The loops that fill slots
  /// also use a literal 3, so these must change together.
  /// </summary>
  private const int ITEMS_PER_PAGE = 3;               // showing 3 badges
  private const int BADGE_TIERS = 3;
  private const int BADGES_TILL_NEXT_TIER = 10;       // used for calculating whether the next button should show itself
  private const int TOTAL_BADGES = 480;               // total badges for challenges type V1

  public event Action OnClose;                        // broadcast when closed

  private int ChallengePageIndex { get; set; }        // track which page of challenges to display
  private int BadgePageIndex { get; set; }            // track which page of badges to display
  private PageType CurrentPage { get; set; }          // track which page badges or challenges are displayed
  private List<Challenge> FinalDisplayChallenges { get; set; }        // final challenge set to be displayed
  private Vector2 BarWidthDimensions;                 // keeps track of the width of the black bar progress
  private Coroutine timeUpdate;
  private bool DisableCompletedSorting = false;

  private static Dictionary<string, int> badgeMap = new Dictionary<string, int>
  {
    { "Spin",           0 },
    { "Win",            1 },
    { "BigWin",         2 },
    { "Winnings",       3 },
    { "CollectHourly",  0 },
    { "WinStreak",      1 },
    { "LoseStreak",     2 },
    { "BuyCredits",     3 }
  };

  private static Dictionary<string, int> iconMap = new Dictionary<string, int>
  {
    { "Spin",           1 },
    { "Win",            1 },
	  { "BigWin",	        1 },
	  { "Winnings",	      1 },
	  { "CollectHourly",  1 },
	  { "WinStreak",      1 },
	  { "LoseStreak",     1 },
	  { "BuyCredits",     1 }
  };

  /// <summary>
  /// Monobehaviour awake function
  /// </summary>
  private void Awake()
  {
    this.CloseButton.OnClick += this.CloseButton_OnClick;
    this.NextButton.OnClick += this.NextButton_OnClick;
    this.PrevButton.OnClick += this.PrevButton_OnClick;
    this.ChallengesTab.OnClick += ChallengesTab_OnClick;
    this.BadgeTab.OnClick += BadgeTab_OnClick;
  }

  /// <summary>
  /// Called to start initialization for the dialog. If we dont have a challenge this dialog
  /// just displays a message that lets the user know more challenges will come soon. GUI
  /// components are hidden and cleared up. Otherwise set the classes challenge variable,
  /// hides all challenges and checks if a nav button needs to display. Then go on to updating
  /// the view.
  /// </summary>
  /// <param name="challenge">challenge we are interested in</param>
  /// <param name="source">the source for this display</param>
  public void Init(Challenge challenge, string source)
  {
    // With no challenge, the challenges tab is unhooked so it cannot reopen an empty page. Only
    // the badge tab stays usable.
    if (challenge == null)
    {
      this.ChallengesTab.OnClick -= this.ChallengesTab_OnClick;

      // if there are no more challenges let the player know and hide challengepage stuff.
      if (this.NoMoreChallengesMessage != null)
      {
        this.NoMoreChallengesMessage.text = "More Challenges Coming Soon!";
        this.ChallengesPage.SetActive(false);
        this.NextButton.gameObject.SetActive(false);
        this.PrevButton.gameObject.SetActive(false);
      }

      if (this.BundleReward != null)
      {
        this.BundleReward.text = string.Empty;
      }

      return;
    }

    // if there is a challenge, hide the message.
    if (this.NoMoreChallengesMessage != null)
    {
      this.NoMoreChallengesMessage.text = string.Empty;
      this.NoMoreChallengesMessage.gameObject.SetActive(false);
      this.ChallengesPage.SetActive(true);
    }

    // The order matters. Slots are hidden before UpdateView so slots past the end of the list stay
    // hidden. The badge page is filled last so its counts are ready when its tab is opened.
    this.Challenge = challenge;
    this.HideAllChallenges();
    this.CheckNavButtons();
    this.UpdateView();
    this.TabCover.SetActive(false);
    this.ChallengesPage.SetActive(true);
    this.BadgesPage.SetActive(false);
    this.UpdateBadgePage();
  }

  /// <summary>
  /// Hides every challenge item
  /// </summary>
  private void HideAllChallenges()
  {
    foreach (var item in this.ActiveChallengeItems)
    {
      item.SetActive(false);
    }
  }

  /// <summary>
  /// Check if nav buttons are needed based on page index and number of
  /// active challenges. This function is needed since a challenge can be marked
  /// complete while the status window is open.
  /// </summary>
  private void CheckNavButtons(bool lastPageReached = false)
  {
    this.NextButton.gameObject.SetActive(true);
    this.PrevButton.gameObject.SetActive(true);

    if (ChallengeManager.Instance.CurrentChallengeKey == "IndividualChallenges" || ChallengeManager.Instance.CurrentChallengeKey == "ChallengeBundles")
    {
      // if on the active challenge page, then disable the buttons or re-enable them related to the number of challenges and page index
      // used in case where the last active challenge is completed while we are displaying.
      if (this.CurrentPage == PageType.Challenges)
      {
        // turn off prev button if on page 0
        if (this.ChallengePageIndex == 0)
        {
          this.PrevButton.gameObject.SetActive(false);
        }

        // if the last page has been reach, then turn off next button regardless
        if (lastPageReached)
        {
          this.NextButton.gameObject.SetActive(false);
        }

        // Hides both buttons when everything fits on one page. That is the case when displayed
        // challenges number three or fewer, or when every eligible or redeemed challenge is a
        // completed bundle and there are no more than three.
        if (ITEMS_PER_PAGE >= (this.FinalDisplayChallenges != null ? this.FinalDisplayChallenges.Count : ChallengeManager.Instance.ActiveChallenges.Count) ||
            (ChallengeManager.Instance.CompletedChallengeBundlesCount == ChallengeManager.Instance.EligibleAndRedeemedChallenges.Count && 
             ChallengeManager.Instance.CompletedChallengeBundlesCount <= ITEMS_PER_PAGE)
           )
        {
          this.NextButton.gameObject.SetActive(false);
          this.PrevButton.gameObject.SetActive(false);
        }
      }
      else if (this.CurrentPage == PageType.Badges)
      {
        this.PrevButton.gameObject.SetActive(false);
        this.NextButton.gameObject.SetActive(true);

        if(lastPageReached)
        {
          this.PrevButton.gameObject.SetActive(true);
          this.NextButton.gameObject.SetActive(false);
        }
      }
    }
  }

    /// <summary>
    /// Update the challenge view for each item missing or available
    /// </summary>
  private void UpdateIndividualChallengesView()
  {
    List<Challenge> challenges = ChallengeManager.Instance.ActiveChallenges;

    this.FinalDisplayChallenges = new List<Challenge>();
    this.TimeLeftLabel.gameObject.SetActive(false);
    this.TimeLeftText.gameObject.SetActive(false);
    this.BundleReward.text = string.Empty;
    this.FinalDisplayChallenges = challenges.ToList(); // all current active challenges

    // Completed and redeemed challenges are appended after the active ones, so they fill the later
    // slots until sorting is turned off by a redemption.
    if (!this.DisableCompletedSorting)
    {
      this.FinalDisplayChallenges.AddRange(ChallengeManager.Instance.EligibleAndRedeemedChallenges.ToList()); // and if there are any completed challenges "autopopulate" them to the top.
    }
     
    // get the challenge data for this page and throw it in the ui
    int startIndex = ITEMS_PER_PAGE * this.ChallengePageIndex;
    bool doneLoadingChallenges = false;

    // With three or fewer challenges everything fits on one page, so Next is hidden.
    if (this.FinalDisplayChallenges.Count <= ITEMS_PER_PAGE)
    {
      doneLoadingChallenges = true;
    }

    // iterate max ITEMS_PER_PAGE times
    for (int i = 0; i < ITEMS_PER_PAGE; i++)
    {
      int index = startIndex + i;
      bool isCompleted = false;

      if (index < this.FinalDisplayChallenges.Count)
      {
        // show
        this.ActiveChallengeItems[i].SetActive(true);

        double goal = ChallengeManager.Instance.CalculateGoal(UserManager.Instance.User, this.FinalDisplayChallenges[index]);
        Resource reward = ChallengeManager.Instance.CalculateReward(UserManager.Instance.User, this.FinalDisplayChallenges[index]);
        double minBet = ChallengeManager.Instance.CalculateMinBet(UserManager.Instance.User, this.FinalDisplayChallenges[index]);
        double currentProgress = ChallengeManager.Instance.GetProgress(UserManager.Instance.User, this.FinalDisplayChallenges[index]);
        // Progress as a fraction of the goal, capped at 1 so the colored bar never grows past the
        // black background. For example, 150 / 300 gives 0.5 and a bar half the background width.
        float barPercentage = (float)(currentProgress / goal);
        barPercentage = barPercentage > 1 ? 1 : barPercentage;

        this.ChallengeTitleText[i].text = this.FinalDisplayChallenges[index].ChallengeName;
        this.PrizeText[i].text = string.Format("{0:N0}", reward.Count);

        // The black bar's size is the full-width reference. It is read per slot because each
        // slot's sprite may differ.
        this.BarWidthDimensions = this.BlackBarSprite[i].dimensions;
        this.UpateChallengeOrBadgeIcon(this.FinalDisplayChallenges[index].Type, this.Icon[i]);

        if (!ChallengeManager.Instance.IsRedeemed(this.FinalDisplayChallenges[index]))
        {
          this.DetailText[i].text = minBet > 0 ? "Min.Bet:" : string.Empty;
          this.DetailTextData[i].text = minBet > 0 ? minBet.ToString("N0") : string.Empty;
          this.BarValueText[i].text = barPercentage > 1 ? "100%" : string.Format("{0:n0} / {1:n0}", Math.Round(currentProgress), goal);
          // Only the first slot on a page reads "In Progress". The others are queued and read
          // "Next up".
          this.StatusText[i].text = i == 0 ? "In Progress" : "Next up";
          this.ColorBarSprite[i].dimensions = new Vector2(this.BarWidthDimensions.x * barPercentage, this.BarWidthDimensions.y);
          this.ChallengeTimeLeftText[i].text = string.Empty;

          this.StatusText[i].color = Color.black;
          this.StatusSprite[i].gameObject.SetActive(true);

          // A challenge finished since the last refresh is paid out here during drawing. That is
          // why the view must not be refreshed in a loop that would redraw the same slot before
          // the manager marks it redeemed.
          if (ChallengeManager.Instance.IsCompleted(this.FinalDisplayChallenges[index]))
          {
            this.RedeemCompletedChallenge(this.FinalDisplayChallenges[index]);
            this.DisableCompletedSorting = true;
          }
        }

        // Runs after the in-progress block so completed or redeemed challenges overwrite its text,
        // bar and colors with the finished state.
        if (ChallengeManager.Instance.IsCompleted(this.FinalDisplayChallenges[index]) || ChallengeManager.Instance.IsRedeemed(this.FinalDisplayChallenges[index]))
        {
          this.DetailText[i].text = string.Empty;
          this.DetailTextData[i].text = string.Empty;
          this.BarValueText[i].text = "100%";
          this.StatusText[i].text = "Completed!";
          this.StatusText[i].color = Color.yellow;
          this.StatusSprite[i].gameObject.SetActive(false);
          this.ColorBarSprite[i].dimensions = new Vector2(this.BarWidthDimensions.x, this.BarWidthDimensions.y);
          this.ChallengeTimeLeftText[i].text = string.Empty;
        }
      }
      else
      {
        // hide
        this.ActiveChallengeItems[i].SetActive(false);
        doneLoadingChallenges = true;
      }
    } //end for

    this.CheckNavButtons(doneLoadingChallenges);
  }

  /// <summary>
  /// A bundle pays only once every active challenge in it is complete. After that, each eligible
  /// completed challenge is redeemed in turn.
  /// </summary>
  private void ShouldRedeemBundlesReward()
  {
    if(ChallengeManager.Instance.CompletedChallengeBundlesCount == ChallengeManager.Instance.ActiveChallenges.Count)
    {
      foreach (var challenge in ChallengeManager.Instance.EligibleAndCompletedChallenges)
      {
        RedeemCompletedChallenge(challenge);
        // Once anything has been redeemed from this dialog, redeemed challenges are no longer
        // appended to the individual list. This keeps later refreshes from listing them again.
        this.DisableCompletedSorting = true;
      }
    }
  }

  /// <summary>
  /// Sums the rewards of every challenge from GetChallenges, not only the active ones. For example,
  /// three challenges paying 1,000 each show "Reward: 3,000".
  /// </summary>
  private double GetTotalChallengeReward()
  {
    double totalReward = 0;
    var challenges = ChallengeManager.Instance.GetChallenges();

    foreach (Challenge challenge in challenges)
    {
      totalReward += ChallengeManager.Instance.CalculateReward(UserManager.Instance.User, challenge).Count;
    }

    return totalReward;
  }

  private void UpdateBundleChallengesView()
  {
    // Bundle view: every challenge shows the same "COMPLETE ALL n TO WIN" line, and the reward is
    // shown once for the whole bundle instead of per slot.
    List<Challenge> challenges = ChallengeManager.Instance.ActiveChallenges;

    this.FinalDisplayChallenges = new List<Challenge>();
    this.TimeLeftLabel.gameObject.SetActive(true);
    this.TimeLeftText.gameObject.SetActive(true);
    this.FinalDisplayChallenges = challenges.ToList(); // all current active challenges
    bool doneLoadingChallenges = false;
    this.BundleReward.text = "Reward: " + string.Format("{0:N0}", this.GetTotalChallengeReward());

    // Redemption runs before the slots are drawn, so a bundle finished this frame draws in its
    // completed state.
    this.ShouldRedeemBundlesReward();

    // get the challenge data for this page and throw it in the ui
    int startIndex = ITEMS_PER_PAGE * this.ChallengePageIndex;

    if (this.FinalDisplayChallenges.Count <= ITEMS_PER_PAGE)
    {
      doneLoadingChallenges = true;
    }

    // iterate max ITEMS_PER_PAGE times
    for (int i = 0; i < ITEMS_PER_PAGE; i++)
    {
      int index = startIndex + i;
      bool isCompleted = false;

      if (index < this.FinalDisplayChallenges.Count)
      {
        // show
        this.ChallengePrePrizeText[i].text = "COMPLETE ALL " + this.FinalDisplayChallenges.Count + " TO WIN";
        this.ActiveChallengeItems[i].SetActive(true);

        double goal = ChallengeManager.Instance.CalculateGoal(UserManager.Instance.User, this.FinalDisplayChallenges[index]);
        Resource reward = ChallengeManager.Instance.CalculateReward(UserManager.Instance.User, this.FinalDisplayChallenges[index]);
        double minBet = ChallengeManager.Instance.CalculateMinBet(UserManager.Instance.User, this.FinalDisplayChallenges[index]);
        double currentProgress = ChallengeManager.Instance.GetProgress(UserManager.Instance.User, this.FinalDisplayChallenges[index]);
        float barPercentage = (float)(currentProgress / goal);
        barPercentage = barPercentage > 1 ? 1 : barPercentage;

        this.ChallengeTitleText[i].text = this.FinalDisplayChallenges[index].ChallengeName;
        this.PrizeText[i].text = string.Empty;

        this.BarWidthDimensions = this.BlackBarSprite[i].dimensions;
        this.UpateChallengeOrBadgeIcon(this.FinalDisplayChallenges[index].Type, this.Icon[i]);

        if (!ChallengeManager.Instance.IsRedeemed(this.FinalDisplayChallenges[index]))
        {
          this.DetailText[i].text = minBet > 0 ? "Min.Bet:" : string.Empty;
          this.DetailTextData[i].text = minBet > 0 ? minBet.ToString("N0") : string.Empty;
          this.BarValueText[i].text = barPercentage > 1 ? "100%" : string.Format("{0:n0} / {1:n0}", Math.Round(currentProgress), goal);
          this.StatusText[i].text = "In Progress";
          this.StatusText[i].color = Color.black;
          this.StatusSprite[i].gameObject.SetActive(true);
          this.ColorBarSprite[i].dimensions = new Vector2(this.BarWidthDimensions.x * barPercentage, this.BarWidthDimensions.y);

          TimeSpan timeRemaining = ChallengeManager.Instance.CalculateTimeRemaining(this.FinalDisplayChallenges[index]);
          this.ChallengeTimeLeftText[i].text = timeRemaining.TotalSeconds <= 0 ? string.Empty : ChallengeManager.Instance.FormatRemainingTimeShort(this.FinalDisplayChallenges[index]);
        }

        if (ChallengeManager.Instance.IsCompleted(this.FinalDisplayChallenges[index]) || ChallengeManager.Instance.IsRedeemed(this.FinalDisplayChallenges[index]))
        {
          this.DetailText[i].text = string.Empty;
          this.DetailTextData[i].text = string.Empty;
          this.BarValueText[i].text = "100%";
          this.StatusText[i].text = "Completed!";
          // Any completed challenge sets the shared bundle timer label to "Completed". The
          // once-a-second timer update can overwrite it again.
          this.TimeLeftText.text = "Completed";
          this.StatusText[i].color = Color.yellow;
          this.StatusSprite[i].gameObject.SetActive(false);
          this.ColorBarSprite[i].dimensions = new Vector2(this.BarWidthDimensions.x, this.BarWidthDimensions.y);
          this.ChallengeTimeLeftText[i].text = string.Empty;
        }
      }
      else
      {
        // hide
        this.ActiveChallengeItems[i].SetActive(false);
        doneLoadingChallenges = true;
      }
    } //end for

    this.CheckNavButtons(doneLoadingChallenges);
  }

  /// <summary>
  /// Left empty on purpose: individual challenges have no expiry, so there is nothing to tick.
  /// </summary>
  private void UpdateIndividualChallengesTimers()
  {
    // individual challenges have infinite time, so no timers updates currently necessary.
  }

  /// <summary>
  /// The whole bundle shares one deadline, taken from the first displayed challenge.
  /// </summary>
  private void UpdateBundleChallengesTimers()
  {
    if (this.FinalDisplayChallenges != null && this.FinalDisplayChallenges.Count > 0)
    {
      if (this.FinalDisplayChallenges[0] != null)
      {
        TimeSpan timeRemaining = ChallengeManager.Instance.CalculateTimeRemaining(this.FinalDisplayChallenges[0]);
        this.TimeLeftText.text = timeRemaining.TotalSeconds <= 0 ? "Expired" : ChallengeManager.Instance.FormatRemainingTimeShort(this.FinalDisplayChallenges[0]);
      }
    }
  }

  private void UpdateTimerView()
  {
    if (this.CurrentPage == PageType.Challenges)
    {
      if (ChallengeManager.Instance.CurrentChallengeKey == "IndividualChallenges")
      {
        this.UpdateIndividualChallengesTimers();
      }
      else if (ChallengeManager.Instance.CurrentChallengeKey == "ChallengeBundles")
      {
        this.UpdateBundleChallengesTimers();
      }
    }
  }

  /// <summary>
  /// Pays out one challenge. It redeems through the manager, saves the user right away so the
  /// payout persists, then pushes the new credit total to the slot machine UI if one is open.
  /// </summary>
  private void RedeemCompletedChallenge(Challenge challenge)
  {
    Resource reward = ChallengeManager.Instance.Redeem(UserManager.Instance.User, challenge);
    UserManager.Instance.Save(true);
    UILogic uiLogic = UnityEngine.Object.FindObjectOfType<UILogic>();

    if (uiLogic != null)
    {
      uiLogic.CompleteDialogBlock();

      if (uiLogic.CurrentSlotMachineUI != null)
      {
        uiLogic.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, false);
      }
    }

    // Badge progress, sound and the coin effect follow only a "Credits" reward and only when the
    // audio manager exists.
    if (reward != null && reward.Name == "Credits")
    {
      if (SlotsAudioManager.Instance != null)
      {
        SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip, 1f, 0f, -1f, null);
        this.UpdateBadgeUserData(challenge);

        if (uiLogic != null)
        {
          uiLogic.ShowCoinExplosion();
        }
      }
    }
  }

  /// <summary>
  /// Start updating status times
  /// </summary>
  public override void Open()
  {
    base.Open();
    // The handle is kept so Close can stop this loop. Otherwise the loop would keep running after
    // the dialog is hidden.
    this.timeUpdate = this.StartCoroutine(this.UpdateTimers());
  }

  /// <summary>
  /// Called when closing the window
  /// </summary>
  public override void Close()
  {
    if (this.timeUpdate != null)
    {
      this.StopCoroutine(this.timeUpdate);
    }

    base.Close();
  }

  private void UpdateView()
  {
    if (this.CurrentPage == PageType.Challenges)
    {
      if (ChallengeManager.Instance.CurrentChallengeKey == "IndividualChallenges")
      {
        this.UpdateIndividualChallengesView();
      }
      else if (ChallengeManager.Instance.CurrentChallengeKey == "ChallengeBundles")
      {
        this.UpdateBundleChallengesView();
      }
    }
    else if (this.CurrentPage == PageType.Badges)
    {
      this.UpdateBadgePage();
    }
  }

  /// <summary>
  /// Called once a second to update challenge status text
  /// </summary>
  protected IEnumerator UpdateTimers()
  {
    // Ticks the timer text only. Full redraws happen on Init, paging and tab changes.
    while (true)
    {
      this.UpdateTimerView();
      yield return new WaitForSeconds(1f);
    }
  }

  #region Tab Logic

  private void ChallengesTab_OnClick()
  {
    this.CurrentPage = PageType.Challenges;
    this.TabCover.SetActive(false);
    this.ChallengesPage.SetActive(true);
    this.BadgesPage.SetActive(false);
    this.CheckNavButtons();
  }

  private void BadgeTab_OnClick()
  {
    if (this.NoMoreChallengesMessage != null)
    {
      this.NoMoreChallengesMessage.text = string.Empty;
    }

    this.CurrentPage = PageType.Badges;
    this.TabCover.SetActive(true);
    this.ChallengesPage.SetActive(false);
    this.BadgesPage.SetActive(true);
    this.BadgePageIndex = 0;
    this.CheckNavButtons();
    this.UpdateBadgePage();
  }
  #endregion

  #region Close, Previous, Next Logic
  /// <summary>
  /// Disable this window if close button pressed.
  /// </summary>
  private void CloseButton_OnClick()
  {
    // Stops any HOTween tweens targeting this dialog before it closes. OnClose listeners run
    // before Close itself.
    HOTween.Kill(this);

    if (this.OnClose != null)
    {
      this.OnClose();
    }

    this.Close();
  }

  private void UpdatePageIndex(bool isNextPressed)
  {
    if (isNextPressed)
    {
      if (this.CurrentPage == PageType.Challenges)
      {
        this.ChallengePageIndex++;
      }
      else if (this.CurrentPage == PageType.Badges)
      {
        this.BadgePageIndex++;
      }
    }
    else // if previous page pressed
    {
      if (this.CurrentPage == PageType.Challenges)
      {
        // Prev can never take the index below 0. Next is not clamped here; CheckNavButtons hides
        // the button on the last page instead.
        this.ChallengePageIndex--;

        if (this.ChallengePageIndex < 0)
        {
          this.ChallengePageIndex = 0; // hitting the prev page button should never get us less than 0
        }
      }
      else if (this.CurrentPage == PageType.Badges)
      {
        this.BadgePageIndex--;

        if (this.BadgePageIndex < 0)
        {
          this.BadgePageIndex = 0; // hitting the prev page button should never get us less than 0
        }
      }
    }

    this.UpdateView();
  }

  /// <summary>
  /// Display previous page
  /// </summary>
  private void PrevButton_OnClick()
  {
    this.UpdatePageIndex(false);
  }

  /// <summary>
  /// Display next page
  /// </summary>
  private void NextButton_OnClick()
  {
    this.UpdatePageIndex(true);
  }

  #endregion

  #region Badge Page Logic

  private enum PageType
  {
    Challenges,
    Badges
  }

  /// <summary>
  /// Records one earned badge for the challenge's type and pays a tier reward when the running
  /// count lands exactly on a tier boundary. The boundaries are cumulative: with
  /// BadgeCountForTierCompletion of 10, 20 and 30, rewards pay at counts 10, 30 and 60. This
  /// assumes at least three tier entries and three BadgeRewards.
  /// </summary>
  private void UpdateBadgeUserData(Challenge challenge)
  {
    double totalBadgeTiersToComplete = 0;
    
    // get the sum count of badges to be earned before completing
    foreach (double badgeCount in challenge.BadgeCountForTierCompletion)
    {
      totalBadgeTiersToComplete += badgeCount;
    }
    
    // Both counters go up before any check. The per-type count decides the tier reward below, and
    // the total feeds the "n/480 COLLECTED" label on the badge page.
    UserManager.Instance.User.GetResource(challenge.Type + "CurrentTierBadgeTypeEarned").Count++;
    UserManager.Instance.User.GetResource("TotalChallengeBadgesEarned").Count++;

    double badgeIndex = UserManager.Instance.User.GetResource(challenge.Type + "CurrentTierBadgeTypeEarned").Count;

    // Equality, not >=, means each tier pays once, when the count first reaches that boundary.
    if (badgeIndex == challenge.BadgeCountForTierCompletion[0])
    {
      this.RewardPlayerForBadgeCompletion(challenge.BadgeRewards[0]);
    }
    else if (badgeIndex == challenge.BadgeCountForTierCompletion[0] + challenge.BadgeCountForTierCompletion[1])
    {
      this.RewardPlayerForBadgeCompletion(challenge.BadgeRewards[1]);
    }
    else if (badgeIndex == totalBadgeTiersToComplete)
    {
      this.RewardPlayerForBadgeCompletion(challenge.BadgeRewards[2]);
    }
    else if (badgeIndex > totalBadgeTiersToComplete)
    {
      UserManager.Instance.User.GetResource(challenge.Type + "CurrentTierBadgeTypeEarned").Count = totalBadgeTiersToComplete;
    }

    // Refreshes the badge page right away so the new counts show even while the challenge page is
    // on top.
    this.UpdateBadgePage();
  }

  private void RewardPlayerForBadgeCompletion(double credits)
  {
    Resource reward = new Resource()
    {
      Name = "Credits",
      Count = credits
    };
    UserManager.Instance.User.UpdateResource(reward);

    if (reward.Name == "Credits" )
    {
      StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "challengesV2Badges", reward.Count);
    }

    UserManager.Instance.Save(true);
    UILogic uiLogic = UnityEngine.Object.FindObjectOfType<UILogic>();

    if (uiLogic != null)
    {
      uiLogic.CompleteDialogBlock();

      if (uiLogic.CurrentSlotMachineUI != null)
      {
        uiLogic.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, false);
      }
    }

    if (SlotsAudioManager.Instance != null)
    {
      SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip, 1f, 0f, -1f, null);
    }
  }

  private void UpdateBadgePage()
  {
    // Shows the earned total against the fixed TOTAL_BADGES figure.
    this.BadgeEarnedText.text = UserManager.Instance.User.GetResource("TotalChallengeBadgesEarned").Count + "/" + TOTAL_BADGES + " COLLECTED";

    // Only indexes 0 and 1 draw anything. Each page fills four badge types, in the order top-left,
    // top-right, bottom-left, bottom-right.
    switch (this.BadgePageIndex)
    {
      case 0:
        this.CheckNavButtons();
        this.UpdateIconAndText("Spin", "Win", "BigWin", "Winnings");
        this.BadgeTitleSet[0].text = "Spin X TIMES";
        this.BadgeTitleSet[1].text = "WIN X TIMES";
        this.BadgeTitleSet[2].text = "BIG WIN X TIMES";
        this.BadgeTitleSet[3].text = "WIN X CREDITS";
        break;
      case 1:
        // Page 1 is the last badge page, so it is flagged as such to hide Next.
        this.CheckNavButtons(true);
        this.UpdateIconAndText("CollectHourly", "WinStreak", "LoseStreak", "BuyCredits");
        this.BadgeTitleSet[0].text = "COLLECT HOURLY BONUS";
        this.BadgeTitleSet[1].text = "WIN X TIMES IN A ROW";
        this.BadgeTitleSet[2].text = "LOSE X TIMES IN A ROW";
        this.BadgeTitleSet[3].text = "BUY CREDITS";
        break;
    }
  }

  private void UpdateIconAndText(string topLeft, string topRight, string bottomLeft, string bottomRight)
  {
    this.UpdateBadgeTierText(topLeft);
    this.UpdateBadgeTierText(topRight);
    this.UpdateBadgeTierText(bottomLeft);
    this.UpdateBadgeTierText(bottomRight);

    // Each badge row shows tiers 1 to 3, which picks sprites ending in _1, _2 and _3 for its type.
    for (int i = 0; i < ITEMS_PER_PAGE; i++)
    {
      this.UpateChallengeOrBadgeIcon(topLeft,     this.BadgeIconSet0[i], (i+1));
      this.UpateChallengeOrBadgeIcon(topRight,    this.BadgeIconSet1[i], (i+1));
      this.UpateChallengeOrBadgeIcon(bottomLeft,  this.BadgeIconSet2[i], (i+1));
      this.UpateChallengeOrBadgeIcon(bottomRight, this.BadgeIconSet3[i], (i+1));
    }
  }


  /// <summary>
  /// The two badge pages reuse the same four text rows. A type's position on its page decides which
  /// row set it writes to.
  /// </summary>
  private void UpdateBadgeTierText(string challengeType)
  {
    Challenge challenge = ChallengeManager.Instance.GetChallengeByType(challengeType);

    switch (challengeType)
    {
      case "Spin":
      case "CollectHourly":
        this.SetBadgeTextIfChallengeExists(challenge, this.BadgeProgressTextSet0);
        break;
      case "Win":
      case "WinStreak":
        this.SetBadgeTextIfChallengeExists(challenge, this.BadgeProgressTextSet1);
        break;
      case "BigWin":
      case "LoseStreak":
        this.SetBadgeTextIfChallengeExists(challenge, this.BadgeProgressTextSet2);
        break;
      case "Winnings":
      case "BuyCredits":
        this.SetBadgeTextIfChallengeExists(challenge, this.BadgeProgressTextSet3);
        break;
    }
  }

  /// <summary>
  /// When no challenge of this type exists, the rows still show "0/n", using the tier sizes of the
  /// first challenge in the full list. That only gives correct labels if all challenges share the
  /// same tier sizes.
  /// </summary>
  private void SetBadgeTextIfChallengeExists(Challenge challenge, List<tk2dTextMesh> badgeTexts)
  {
    if (challenge != null)
    {
      this.SetBadgeTypeText(challenge, badgeTexts);
    }
    else
    {
      List<Challenge> challenges = ChallengeManager.Instance.GetChallenges();

      if (challenges != null && challenges.Count > 0)
      {
        Challenge tempChallenge = challenges[0];

        for (int index = 0; index < tempChallenge.BadgeCountForTierCompletion.Count; index++)
        {
          badgeTexts[index].text = "0/" + tempChallenge.BadgeCountForTierCompletion[index].ToString();
        }
      }
    }
  }

  /// <summary>
  /// Splits one cumulative per-type count across the three tier rows. With tiers 10, 20 and 30 and
  /// 25 earned, the rows read "10/10", "15/20" and "0/30". With 65 earned, every row is full.
  /// </summary>
  private void SetBadgeTypeText(Challenge challenge, List<tk2dTextMesh> badgeTexts)
  {
    double currentBadgeTypeEarned = UserManager.Instance.User.GetResource((challenge.Type + "CurrentTierBadgeTypeEarned")).Count;

    // Starts every row at "0/n". The checks below overwrite only the tiers the player has reached,
    // so later tiers keep the zero text.
    for (int index = 0; index < challenge.BadgeCountForTierCompletion.Count; index++)
    {
      badgeTexts[index].text = "0/" + challenge.BadgeCountForTierCompletion[index].ToString();
    }

    // Tier 0 is capped at its own size. Any count of 10 or more shows "10/10" in the example.
    if (currentBadgeTypeEarned >= challenge.BadgeCountForTierCompletion[0])
    {
      badgeTexts[0].text = challenge.BadgeCountForTierCompletion[0] + "/" + challenge.BadgeCountForTierCompletion[0];
    }
    else
    {
      badgeTexts[0].text = currentBadgeTypeEarned + "/" + challenge.BadgeCountForTierCompletion[0];
    }

    if (currentBadgeTypeEarned >= challenge.BadgeCountForTierCompletion[0] + challenge.BadgeCountForTierCompletion[1])
    {
      badgeTexts[1].text = challenge.BadgeCountForTierCompletion[1] + "/" + challenge.BadgeCountForTierCompletion[1];
    }
    else if (currentBadgeTypeEarned > challenge.BadgeCountForTierCompletion[0])
    {
      badgeTexts[1].text = (currentBadgeTypeEarned - challenge.BadgeCountForTierCompletion[0]) + "/" + challenge.BadgeCountForTierCompletion[1];
    }

    if (currentBadgeTypeEarned >= challenge.BadgeCountForTierCompletion[0] + challenge.BadgeCountForTierCompletion[1] + challenge.BadgeCountForTierCompletion[2])
    {
      badgeTexts[2].text = challenge.BadgeCountForTierCompletion[2] + "/" + challenge.BadgeCountForTierCompletion[2];
    }
    else if (currentBadgeTypeEarned > (challenge.BadgeCountForTierCompletion[1] + challenge.BadgeCountForTierCompletion[0]))
    {
      // Subtracts both earlier tiers so this row shows progress inside tier 2 only. With 40 earned
      // in the example, that is 40 - 10 - 20 = 10, shown as "10/30".
      badgeTexts[2].text = (currentBadgeTypeEarned - challenge.BadgeCountForTierCompletion[0] - challenge.BadgeCountForTierCompletion[1]) + "/" + challenge.BadgeCountForTierCompletion[2];
    }
  }

  /// <summary>
  /// When no tier is given, challenge slots use 3, the tier-3 art for the type. Unknown types log
  /// an error and leave the sprite unchanged.
  /// </summary>
  private void UpateChallengeOrBadgeIcon(string challengeType, tk2dSprite sprite, int tier = 3)
  {
    switch (challengeType)
    {
      case "Spin":
        sprite.SetSprite("challenge_badge_spinxtimes_" + tier); break;
      case "Win":
        sprite.SetSprite("challenge_badge_winxtimes_" + tier); break;
      case "BigWin":
        sprite.SetSprite("challenge_badge_bigwin_" + tier); break;
      case "Winnings":
        sprite.SetSprite("challenge_badge_winxcredits_" + tier); break;
      case "CollectHourly":
        sprite.SetSprite("challenge_badge_collecthourly_" + tier); break;
      case "WinStreak":
        sprite.SetSprite("challenge_badge_winxinarow_" + tier); break;
      case "LoseStreak":
        sprite.SetSprite("challenge_badge_loseinarow_" + tier); break;
      case "BuyCredits":
        sprite.SetSprite("challenge_badge_packages_" + tier); break;
      default:
        UnityEngine.Debug.LogError("challenge type not supported: " + challengeType);
        break;
    }
  }
  #endregion
}

/*
 * Tournament info window with three tab pages: Current (ladder, prize tiers, personal stats),
 * History (past results shown in pages) and Rules (pages stepped through one at a time). Init
 * stores the machine name and fills the pages when the user has a tournament for it. While Open is
 * true, Update refreshes the ladder and the prize data at time-based moments and refreshes history
 * every frame. Tabs map to pages by their index, 0 to 2. Start resets Open to false, so Open has
 * to be set after Start has run.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine;
using System.Linq;
using System;

public class TournamentMoreInfoWindow : MonoBehaviour {

    public TabSet TabSet;
    public bool Open { get; set; }

    public GameObject CurrentPage;
    public List<TournamentStandingCard> TournamentStandingCards;
    public List<TournamentInfoLines> PositionPrizeCards;
    public List<TournamentInfoLines> StatsCards;
    public tk2dTextMesh StatsHeader;

    public GameObject HistoryPage;
    public List<TournamentInfoLines> HistoryLines;
    public tk2dUIItem HistoryPreviousBtn;
    public tk2dUIItem HistoryNextBtn;
    int HistoryPages;
    int HistoryIndex;

    public GameObject RulesPage;
    public List<GameObject> RulePages;
    public tk2dTextMesh RulesHeader;
    public tk2dUIItem RulesPreviousBtn;
    public tk2dUIItem RulesNextBtn;
    int RulesIndex = 0;

    string MachineName;

    void Awake()
    {
        TabSet.TabClick += OnWindowScreenTabClicked;

        HistoryPreviousBtn.OnClick += HistoryPageLeft;
        HistoryNextBtn.OnClick += HistoryPageRight;

        RulesPreviousBtn.OnClick += RulesPageLeft;
        RulesNextBtn.OnClick += RulesPageRight;

        // All three tabs are enabled; Start then selects tab 0, the Current page.
        TabSet.EnableTab(TabSet.Tabs[2]);
        TabSet.EnableTab(TabSet.Tabs[1]);
        TabSet.EnableTab(TabSet.Tabs[0]);
    }

    void Start () {
        Open = false;

        WindowScreenChangePage(TabSet.Tabs[0]);
    }
	
	void Update () {
        if (!Open)
        {
            return;
        }

        if (UserManager.Instance.User.HasTournamentForMachine(MachineName))
        {
            var user = UserManager.Instance.User;
            var tourney = user.GetTournamentForMachine(MachineName);
            // timeLeft is the tournament duration minus the time elapsed since StartTime, in
            // seconds.
            var timeLeft = (tourney.Duration - (DateTime.UtcNow - tourney.StartTime)).TotalSeconds;
            // The ladder refreshes on frames where the whole seconds are a multiple of 5 and the
            // fraction is above 0.8. For example, 125.9 qualifies and 125.5 does not, which gives
            // about 0.2s of refreshes every 5 seconds.
            if ((int)timeLeft % 5 == 0 && Math.Abs(timeLeft - (int)timeLeft) > .8)
            {
                SetCurrentLadder();
            }

            // Truncated tenths that are a multiple of 5 trigger a refresh: 12.05 gives 120 and
            // refreshes, while 12.13 gives 121 and does not.
            if(((int) (timeLeft*10)) % 5 == 0)
            {
                SetCurrentData();
            }

            SetHistoryData();
        }
    }

    public void Init(string machineName)
    {
        MachineName = machineName;
        if (UserManager.Instance.User.HasTournamentForMachine(machineName))
        {
            SetCurrentLadder();
            SetCurrentData();
            SetHistoryData();

           
        }


        SetRulesData();
    }

    #region Current
    /// <summary>
    /// Card i gets rank i. j shifts the opponent index after the user's own card: with yourIndex 2,
    /// cards 0 and 1 show Opponents[0] and [1], card 2 shows "You", and card 3 shows Opponents[2].
    /// Opponents therefore excludes the user.
    /// </summary>
    public void SetCurrentLadder()
    {
        var user = UserManager.Instance.User;
        var tourney = user.GetTournamentForMachine(MachineName);
        int i = 0;
        int j = 0;
        int yourIndex = user.GetPlaceInTournament(MachineName);

        // set your rank and standing
        
        foreach (TournamentStandingCard standingCard in TournamentStandingCards)
        {
            long value;
            TournamentPlayer player;
            if (i == yourIndex)
            {
                player = new TournamentPlayer() { Name = "You" };
                player.FacebookId = user.TournamentCollection.UserPlayer.FacebookId; // Player profile pic
                value = (long)tourney.UserCurrentScore;
                j = -1;
            }
            else
            {
                var entrant = tourney.Opponents[i + j];
                player = entrant.Player;
                value = (long)entrant.CurrentScore;
            }

            standingCard.SetInfo(player, i++, value);
        }
    }

    public void SetCurrentData()
    {
        var user = UserManager.Instance.User;
        var tourney = user.GetTournamentForMachine(MachineName);
        // Each prize row shows the pool share for its tier from the machine's tournament config,
        // rounded up by GetRewardString.
        var config = GameConfig.Instance.GetTournamentConfigForMachine(MachineName);
        PositionPrizeCards[0].SetInfo("Rank-Gold", "1", GetRewardString(tourney, config.PercentRewardFirstPlace), string.Empty, string.Empty);
        PositionPrizeCards[1].SetInfo("Rank-Silver", "2", GetRewardString(tourney, config.PercentRewardSecondPlace), string.Empty, string.Empty);
        PositionPrizeCards[2].SetInfo("Rank-Red", "3", GetRewardString(tourney, config.PercentRewardThirdPlace), string.Empty, string.Empty);
        PositionPrizeCards[3].SetInfo("Rank-Yellow", "4-20", GetRewardString(tourney, config.PercentRewardTopTwenty), string.Empty, string.Empty);
        PositionPrizeCards[4].SetInfo("Rank-Blue", "21-50", GetRewardString(tourney, config.PercentRewardTopFifty), string.Empty, string.Empty);



        var stats = user.TournamentCollection.Stats;
        // The header shows the sum of all stat entries. Entries missing from a short list show "0"
        // on their cards.
        StatsHeader.text = "YOUR STATS (" + stats.Sum(x => x) + ")";
        StatsCards[0].SetInfo("Rank-Gold", "Gold Medals", stats.Count > 0 ? stats[0].ToString() : "0", string.Empty, string.Empty);
        StatsCards[1].SetInfo("Rank-Silver", "Silver Medals", stats.Count > 1 ? stats[1].ToString() : "0", string.Empty, string.Empty);
        StatsCards[2].SetInfo("Rank-Red", "Red Ribbons", stats.Count > 2 ? stats[2].ToString() : "0", string.Empty, string.Empty);
        StatsCards[3].SetInfo("Rank-Yellow", "Yellow Ribbons", stats.Count > 3 ? stats[3].ToString() : "0", string.Empty, string.Empty);
        StatsCards[4].SetInfo("Rank-Blue", "Blue Ribbons", stats.Count > 4 ? stats[4].ToString() : "0", string.Empty, string.Empty);
    }

    private static string GetRewardString(Tournament tournament, double percentReward) {
        // The pool share is rounded up and formatted with group separators: a pool of 10000 at
        // 0.15 gives "1,500", and a share of 333.2 gives "334".
        return string.Format("{0:#,###0}", Math.Ceiling(tournament.CurrentRewardPool * percentReward));
    }
    #endregion

    #region History
    public void SetHistoryData()
    {
        var user = UserManager.Instance.User;
        int linesPerPage = HistoryLines.Count;
        // Page count is the whole-number division plus one: with 12 history entries and 5 lines,
        // that makes 3 pages.
        HistoryPages = (user.TournamentCollection.History.Count / linesPerPage) + 1;

        int i = 0;
        foreach (TournamentInfoLines infoObj in HistoryLines)
        {
            // Line i of page HistoryIndex reads entry HistoryIndex*linesPerPage+i, and lines past
            // the end of the list are hidden.
            int listIndex = (HistoryIndex*linesPerPage) + i;
            if (user.TournamentCollection.History.Count > listIndex)
            {
                infoObj.gameObject.SetActive(true);
                var history = user.TournamentCollection.History[listIndex];
                // A place of 50 or more gives an empty rank symbol, so TournamentInfoLines hides
                // that line's icon.
                infoObj.SetInfo(GetRankSymbol(history.Place), (history.Place + 1).ToString(), string.Format("{0:#,###0}", history.Prize), history.Game, history.Date.ToShortDateString());
            }
            else
            {
                infoObj.gameObject.SetActive(false);
            }
            i++;
        }

        UpdateHistoryButtons();
       
    }

    /// <summary>
    /// Uses the same zero-based tiers as the leaderboard rows, except that places of 50 and above
    /// return an empty string instead of black.
    /// </summary>
    public string GetRankSymbol(int place)
    {
        if (place == 0)
        {
            return "Rank-Gold";
        }
        else if (place == 1)
        {
            return "Rank-Silver";
        }
        else if (place == 2)
        {
            return "Rank-Red";
        }
        else if (place < 20)
        {
            return "Rank-Yellow";
        }
        else if (place < 50)
        {
            return "Rank-Blue";
        }

        return string.Empty;
    }

    public void HistoryPageLeft()
    {
        HistoryIndex--;
        HistoryIndex = Math.Max(HistoryIndex, 0);
        SetHistoryData();
        UpdateHistoryButtons();
    }

    public void HistoryPageRight()
    {
        HistoryIndex++;
        // The upper bound comes from HistoryPages as computed by the last SetHistoryData call.
        HistoryIndex = Math.Min(HistoryIndex, HistoryPages-1);
        SetHistoryData();
        UpdateHistoryButtons();
    }

    public void UpdateHistoryButtons()
    {
        // Previous shows only after the first page, and Next only before the last page.
        HistoryPreviousBtn.gameObject.SetActive(HistoryIndex > 0);
        HistoryNextBtn.gameObject.SetActive(HistoryIndex < HistoryPages - 1);
    }
    #endregion

    #region Rules
    public void SetRulesData()
    {
        int i = 0;
        foreach (var page in RulePages)
        {
            // Only the page at RulesIndex is active, and every other rules page is hidden.
            page.SetActive(i == RulesIndex);
            i++;
        }

        UpdateRulesButtons();
    }

    public void RulesPageLeft()
    {
        RulesIndex--;
        RulesIndex = Math.Max(RulesIndex, 0);
        SetRulesData();
        UpdateRulesButtons();
    }

    public void RulesPageRight()
    {
        RulesIndex++;
        // RulesIndex is clamped to 0 through RulePages.Count-1.
        RulesIndex = Math.Min(RulesIndex, RulePages.Count - 1);
        SetRulesData();
        UpdateRulesButtons();
    }

    public void UpdateRulesButtons()
    {
        RulesPreviousBtn.gameObject.SetActive(RulesIndex > 0);
        RulesNextBtn.gameObject.SetActive(RulesIndex < RulePages.Count - 1);
    }
    #endregion

    public void OnWindowScreenTabClicked(System.Object sender, TabEventArgs e)
    {
        WindowScreenChangePage(e.Tab);
    }

    /// <summary>
    /// All three pages are hidden first, and then the page matching the clicked tab is shown. A tab
    /// other than the first three leaves every page hidden.
    /// </summary>
    public void WindowScreenChangePage(Tab tabClicked)
    {
        // Reset Pages
        CurrentPage.SetActive(false);
        HistoryPage.SetActive(false);
        RulesPage.SetActive(false);


        if (tabClicked == TabSet.Tabs[0])
        {
            CurrentPage.SetActive(true);
        }
        else if (tabClicked == TabSet.Tabs[1])
        {
            HistoryPage.SetActive(true);
        }
        else if (tabClicked == TabSet.Tabs[2])
        {
            RulesPage.SetActive(true);
        }

    }



}

/*
 * Slide-out panel for the real-time tournament the player is in. It shows a three-slot ladder, a
 * timer, the prize pool and player count, a results screen at the end, and connecting and
 * cannot-connect screens. Start wires the buttons, restores the open or closed state from a user
 * flag and subscribes to RTTournamentManager events; OnDestroy removes the same handlers.
 * OnNewTournaments picks CurrentTournament, and the started, updated and ended events refresh the
 * display only for that tournament. Update refreshes it once a second and spins the loading icon
 * while connecting. OnEnded also credits prize money and logs analytics.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Engine;
using Holoville.HOTween;
using RTTournaments;

public class YoloTournamentWindow : MonoBehaviour
{
    //States
    public const string SCREEN_LADDER = "ladder";
    public const string SCREEN_RESULTS = "results";
    public const string SCREEN_CONNECTING = "connecting";
    public const string SCREEN_CANNOT_CONNECT = "cannot connect";

    /// <summary>
    /// Indexed by zero-based rank in SetResults: ranks 0 to 4 take the first five strings, ranks 5
    /// to 9 take index 5, and ranks 10 to 49 take the last one.
    /// </summary>
    public static string[] ResultStrings = new string[] { "Incredible!", "Superb!", "Great!", "Amazing!", "Excellent!", "Very Good!", "Good!" };

    /// <summary>
    /// Local positions used as tween targets. The window slides between OpenPosition and
    /// ClosePosition, and the vertical bar moves the opposite way: it is hidden at
    /// VBarClosePosition while the window is open and shown at VBarOpenPosition while it is closed.
    /// </summary>
    private Vector3 OpenPosition = new Vector3(347.7f, 0f, 0f);
    private Vector3 ClosePosition = new Vector3(237.4f, 0f, 0f);
    private Vector3 WindowScreenOpenPosition = new Vector3(-222f, -129f, -30f);
    private Vector3 WindowScreenClosePosition = new Vector3(-811.2f, -129f, -30f);
    private Vector3 DetailsScreenOpenPosition = new Vector3(-270f, 57f, -30f);
    private Vector3 DetailsScreenClosePosition = new Vector3(-479f, 57f, -30f);
    private Vector3 VBarOpenPosition = new Vector3(-45.90784f, -14.09543f, 0f);
    private Vector3 VBarClosePosition = new Vector3(-300f, -14.09543f, 0f);

    //Top-level UI Elements
    public GameObject LadderScreen;

    //Ladder UI Elements
    public YoloTournamentPlayerCard PlayerContainer1;
    public tk2dUIItem PlayerContainer1Button;

    public YoloTournamentPlayerCard PlayerContainer2;
    public tk2dUIItem PlayerContainer2Button;

    public YoloTournamentPlayerCard PlayerContainer3;
    public tk2dUIItem PlayerContainer3Button;

    public tk2dTextMesh TimerValue;
    public tk2dTextMesh TimerNextValue;
    public tk2dSlicedSprite TimerBlackBar;
    public tk2dSlicedSprite ProgressBar;
    public tk2dTextMesh PrizePoolValue;

    public tk2dUIItem CloseButton;

    public tk2dTextMesh PlayerAmount;

    public GameObject WaitingSubscreen;
    public tk2dTextMesh WaitingSubcreenTime;

    public GameObject SpinToRankSubscreen;
    public tk2dTextMesh MinBetText;
    public tk2dTextMesh MinBetAmount;

    //Results UI Elements
    public GameObject ResultScreen;
    public tk2dTextMesh ResultText;
    public tk2dTextMesh RankValue;
    public GameObject PrizeLabel;
    public tk2dTextMesh PrizeValue;
    public tk2dTextMesh NextValue;

    //Connecting UI
    public GameObject ConnectingScreen;
    public tk2dSprite LoadingIcon;
    public tk2dUIItem CloseButton2;

    //Cannot connect UI
    public GameObject CannotConnectScreen;
    public tk2dUIItem TryAgainButton;

    //Exterior Elements
    public TournamentMoreInfoWindow WindowScreen;
    public tk2dUIItem WindowScreenBG;

    public GameObject VerticalBar;
    public TournamentPlayerPick PlayerPick;
    public tk2dUIItem OpenTab;
    public GameObject OpenTabOpenIcon;
    public GameObject OpenTabCloseIcon;
    public tk2dSlicedSprite BGPane;
    public tk2dTextMesh TitleText;
    public YoloTournamentWinners WinnersPanel;

    public TournamentDetailsCard DetailsCard;

    /// <summary>
    /// Full tournament length in seconds, set in SetCurrentTournament and used by UpdateTimer as
    /// the denominator of the elapsed fraction.
    /// </summary>
    double TournamentTime;
    DateTime TournamentStartTime;
    DateTime TournamentEndTime;
    /// <summary>
    /// Set at the start of OpenWindow and CloseWindow, before any tween runs, so ToggleWindow and
    /// IsOpen see the target state even mid-animation.
    /// </summary>
    bool Open;

    string machineName;
    int lastPlaceInTournament;
    bool ready;
    DateTime completedTime;
    TournamentPlayer localPlayer;

    /// <summary>
    /// The tournament this window follows. Started, updated and ended events for other tournaments
    /// leave the display alone, and it is null after a disconnect.
    /// </summary>
    RTTournaments.Tournament CurrentTournament { get; set; }

    /// <summary>
    /// Step index from 0 to 11 of the spinning loading icon. It starts at -1 so the first step
    /// advanced lands on 0.
    /// </summary>
    int LoadingIconTurnCount = -1;
    float LoadingIconTurnDeltaTime;

    bool HasDoneLastSecondUpdate = false;

    DateTime LastLadderUpdateTime;

    int OldRank = -1;

    public tk2dSpriteCollectionData FakeCardCollectionData;

    Tweener PrizeTween;

    double opponentMinScore;

    /// <summary>
    /// Slot order is ladder order: index 0 is the top visible slot, and UpdatePlaceDisplay fills
    /// them by index.
    /// </summary>
    YoloTournamentPlayerCard[] PlayerCards;

    double prizeRewardValue;
    /// <summary>
    /// The setter also formats the value without decimals into PrizePoolValue and commits the mesh,
    /// so PrizePoolValue must be assigned.
    /// </summary>
    public double PrizeRewardValue
    {
        get
        {
            return prizeRewardValue;
        }
        set
        {
            prizeRewardValue = value;
            PrizePoolValue.text = Util.CreditFormat(prizeRewardValue, false, false, Util.DecimalFormat.NoDecimals);
            PrizePoolValue.Commit();
        }
    }


    void Start()
    {
        // Built here rather than in the inspector, so every other method that uses PlayerCards
        // needs Start to have run first.
        PlayerCards = new YoloTournamentPlayerCard[]
        {
            PlayerContainer1,
            PlayerContainer2,
            PlayerContainer3
        };

        // Only when a fake-player collection is assigned does each card remember its current
        // profile-pic collection as the default and get the fake one as a fallback. The winners
        // panel's own card and its non-null cards get the same treatment.
        if (FakeCardCollectionData != null)
        {
            foreach (var card in PlayerCards)
            {
                card.DefaultIconCollection = card.ProfilePic.Collection;
                card.FallbackFakePlayerIconCollection = FakeCardCollectionData;
            }

            if (WinnersPanel != null)
            {
                if (WinnersPanel.PlayerCard != null)
                {
                    WinnersPanel.PlayerCard.DefaultIconCollection = WinnersPanel.PlayerCard.ProfilePic.Collection;
                    WinnersPanel.PlayerCard.FallbackFakePlayerIconCollection = FakeCardCollectionData;
                }
                foreach (var card in WinnersPanel.Cards)
                {
                    if (card != null)
                    {
                        card.DefaultIconCollection = card.ProfilePic.Collection;
                        card.FallbackFakePlayerIconCollection = FakeCardCollectionData;
                    }
                }
            }
        }

        OpenTab.OnClick += ToggleWindow;
        CloseButton.OnClick += ToggleWindowScreen;
        TryAgainButton.OnClick += RetryTournamentRequest;

        var user = UserManager.Instance.User;
        // The flag keeps the open or closed choice between sessions; OpenWindow clears it and
        // CloseWindow sets it again.
        if (user.HasFlag("HideTournamentLeaderboard"))
        {
            CloseWindow(true);
        }
        else
        {
            OpenWindow(true);
        }

        var rtman = RTTournamentManager.Instance;
        if (rtman != null)
        {
            rtman.OnDisconnected += OnDisconnected;
            rtman.OnTournamentEnded += OnEnded;
            rtman.OnTournamentUpdated += OnUpdated;
            rtman.OnTournamentStarted += OnStarted;
            rtman.OnNewTournaments += OnNewTournaments;

            // When already connected, tournaments are handled at once instead of waiting for the
            // next OnNewTournaments event.
            if (rtman.IsConnected)
            {
                OnNewTournaments();
            }
            else
            {
                ToggleScreen(SCREEN_CONNECTING);
            }
        }
    }

    /// <summary>
    /// Acts only while no tournament is selected, so later new-tournament events never switch away
    /// from the current one; OnDisconnected clears the selection so the next event picks again.
    /// </summary>
    void OnNewTournaments()
    {
        if (CurrentTournament == null)
        {
            ToggleScreen(SCREEN_LADDER);

            var user = UserManager.Instance.User;
            // The bet is truncated to an int before the lookup. If no tournament matches the bet,
            // the first one in the manager's list is used.
            int userBet = (int)user.BetAmount;
            var rtman = RTTournamentManager.Instance;
            var tournament = rtman.GetTournamentForBet(userBet);
            if (tournament == null)
            {
                var tournaments = rtman.GetAllTournaments();
                if (tournaments != null && tournaments.Length > 0)
                {
                    tournament = tournaments[0];
                }
            }

            if (tournament != null)
            {
                // The position request for this tournament is sent before it becomes current and
                // its display is first drawn.
                rtman.RequestPosition(tournament.Info.Id);
                SetCurrentTournament(tournament);
            }
        }
    }

    void OnStarted(RTTournaments.Tournament tournament)
    {
        if (CurrentTournament == tournament)
        {
            var user = UserManager.Instance.User;
            UpdatePlaceDisplay(user, tournament);
            ToggleScreen(SCREEN_LADDER);
        }
    }

    void OnUpdated(RTTournaments.Tournament tournament)
    {
        if (tournament == CurrentTournament)
        {
            // Resetting LastUpdate makes the one-second tick in TryUpdateInterval count from this
            // server update, so no local redraw follows right away.
            secondsSinceServerUpdate = 0;
            LastUpdate = DateTime.UtcNow;
            var user = UserManager.Instance.User;
            UpdatePlaceDisplay(user, tournament);
        }
    }

    void OnEnded(RTTournaments.Tournament tournament, int position, long winAmount)
    {
        var user = UserManager.Instance.User;

        if (tournament == CurrentTournament)
        {
            UpdatePlaceDisplay(user, tournament);
            // The grace period is shown in the results screen's "next" field.
            SetResults(position, winAmount, (int)tournament.Info.GracePeriodSeconds);

            if (WinnersPanel != null)
            {
                WinnersPanel.ShowWinners(tournament.Leaders, position, tournament.PlayerScore, winAmount);
            }
        }

        // The credit step runs for any ended tournament with a positive win, not only
        // CurrentTournament.
        if (winAmount > 0)
        {
            // Wins above 100,000,000 are logged as ignored and never added to the user's credits.
            if (winAmount > 100000000)
            {
                StatsManager.Instance.LogEvent("Tournament_rt_grant_ignored", new Dictionary<string, object>
                {
                    { "winAmount", winAmount }
                }, endSession: false);
            }
            else
            {
                user.Credits += (double)winAmount;
                UserManager.Instance.TrackInflow("rtTournament", winAmount);

                var parameters = new Dictionary<string, object>
                {
                    { "tournamentId", tournament.Info.Id },
                    { "totalPrizePool", tournament.PrizeTotal },
                    { "playerScore", tournament.PlayerScore },
                    { "playerRank", position + 1 },
                    { "playerWinnings", winAmount },
                    { "tournamentDuration", tournament.Info.DurationSeconds }
                };

                if (!string.IsNullOrEmpty(UserManager.Instance.LastMachineSpunInSession))
                {
                    parameters.Add("machine", UserManager.Instance.LastMachineSpunInSession);
                }

                StatsManager.Instance.LogEvent("Tournament_rt_won", parameters, endSession: false);

                var logic = GameObject.FindObjectOfType<UILogic>();
                // The slot machine's credit display is refreshed only when a machine UI is
                // currently open.
                if (logic != null && logic.CurrentSlotMachineUI != null)
                {
                    logic.CurrentSlotMachineUI.UpdateCredits(user.Credits);
                }
            }
        }
    }

    void OnDisconnected()
    {
        // Clearing the tournament stops the per-second refresh in Update until OnNewTournaments
        // picks one again.
        ToggleScreen(SCREEN_CONNECTING);
        SetCurrentTournament(null);
    }

    void Update()
    {
        if (CurrentTournament != null)
        {
            TryUpdateInterval();
        }

        // Every 0.3 seconds the icon advances one step of -30 degrees; 12 steps make a full turn,
        // so one rotation takes 3.6 seconds.
        if (ConnectingScreen.activeSelf)
        {
            LoadingIconTurnDeltaTime += Time.deltaTime;
            if (LoadingIconTurnDeltaTime >= 0.3f)
            {
                LoadingIconTurnDeltaTime = 0;
                LoadingIconTurnCount++;

                if (LoadingIconTurnCount >= 12)
                    LoadingIconTurnCount = 0;

                LoadingIcon.transform.localRotation = Quaternion.Euler(0, 0, -30 * LoadingIconTurnCount);
            }
        }
    }

    void OnDestroy()
    {
        var rtman = RTTournamentManager.Instance;
        if (rtman != null)
        {
            rtman.OnDisconnected -= OnDisconnected;
            rtman.OnTournamentEnded -= OnEnded;
            rtman.OnTournamentUpdated -= OnUpdated;
            rtman.OnTournamentStarted -= OnStarted;
            rtman.OnNewTournaments -= OnNewTournaments;
        }
    }

    /// <summary>
    /// Hides every screen and then shows only the one whose name matches, so an unknown name leaves
    /// all of them hidden. The winners panel is always hidden here and only comes back through
    /// ShowWinners.
    /// </summary>
    public void ToggleScreen(string screen)
    {
        LadderScreen.SetActive(false);
        ResultScreen.SetActive(false);

        ConnectingScreen.SetActive(false);
        CannotConnectScreen.SetActive(false);

        if (WinnersPanel != null)
        {
            WinnersPanel.gameObject.SetActive(false);
        }

        if (screen == SCREEN_LADDER)
            LadderScreen.SetActive(true);

        if (screen == SCREEN_RESULTS)
            ResultScreen.SetActive(true);

        if (screen == SCREEN_CONNECTING)
            ConnectingScreen.SetActive(true);

        if (screen == SCREEN_CANNOT_CONNECT)
            CannotConnectScreen.SetActive(true);
    }

    public void ToggleWindow()
    {
        if (Open)
        {
            CloseWindow();
        }
        else
        {
            OpenWindow();
        }
    }

    public void OpenWindow(bool animate = true)
    {
        Open = true;

        if (animate)
        {
            // Moving the window open also tucks the vertical bar away, with a shorter tween.
            HOTween.To(transform, 0.5f, new TweenParms().Prop("localPosition", OpenPosition));
            OpenTabOpenIcon.SetActive(false);
            OpenTabCloseIcon.SetActive(true);

            HOTween.To(VerticalBar.transform, 0.2f, new TweenParms().Prop("localPosition", VBarClosePosition));
        }
        else
        {
            OpenTabOpenIcon.SetActive(false);
            OpenTabCloseIcon.SetActive(true);
            transform.localPosition = OpenPosition;
            VerticalBar.transform.localPosition = VBarClosePosition;
        }

        var user = UserManager.Instance.User;
        // Clearing the flag lets the next Start reopen the window.
        user.UnsetFlag("HideTournamentLeaderboard");

        var logic = GameObject.FindObjectOfType<GameLogic>();
        if (logic != null)
        {
            // Tells the game logic to lay the slot machine out for the tournament panel;
            // CloseWindow switches it back to "default".
            logic.ShiftSlotMachine("tournament", animate);
        }
    }

    public void CloseWindow(bool animate = true)
    {
        Open = false;

        if (animate)
        {
            // When closing, the tab icons and the vertical bar wait for the slide to finish, so
            // the bar only appears once the window is out of the way.
            HOTween.To(transform, 0.5f, 
                new TweenParms().Prop("localPosition", ClosePosition)
                .OnComplete(() => 
                {
                    OpenTabOpenIcon.SetActive(true);
                    OpenTabCloseIcon.SetActive(false);
                    HOTween.To(VerticalBar.transform, 0.5f, new TweenParms().Prop("localPosition", VBarOpenPosition));
                }));
        }
        else
        {
            OpenTabOpenIcon.SetActive(true);
            OpenTabCloseIcon.SetActive(false);
            transform.localPosition = ClosePosition;
            VerticalBar.transform.localPosition = VBarOpenPosition;
        }

        var user = UserManager.Instance.User;
        user.SetFlag("HideTournamentLeaderboard");

        var logic = GameObject.FindObjectOfType<GameLogic>();
        if (logic != null)
        {
            logic.ShiftSlotMachine("default", animate);
        }
    }

    /// <summary>
    /// WindowScreen.Open decides the direction. Opening turns the modal on and subscribes this
    /// method to the modal background click, so a click outside closes it; closing removes that
    /// subscription so it is not added twice. A UILogic must exist in the scene.
    /// </summary>
    public void ToggleWindowScreen()
    {
        var ui = GameObject.FindObjectOfType<UILogic>();

        if (WindowScreen.Open)
        {
            ui.Modal = ModalMode.Off;
            HOTween.To(WindowScreen.transform, 0.2f, new TweenParms().Prop("localPosition", WindowScreenClosePosition));
            WindowScreen.Open = false;
            ui.ModalBG.GetComponent<tk2dUIItem>().OnClick -= this.ToggleWindowScreen;
        }
        else
        {
            ui.Modal = ModalMode.Dialog;
            HOTween.To(WindowScreen.transform, 0.2f, new TweenParms().Prop("localPosition", WindowScreenOpenPosition));
            WindowScreen.Open = true;
            ui.ModalBG.GetComponent<tk2dUIItem>().OnClick += this.ToggleWindowScreen;
        }
    }

    /// <summary>
    /// Shares WindowScreen.Open with ToggleWindowScreen. Clicking the modal background runs
    /// CloseDetailsScreen, which clears the flag and removes its own handler.
    /// </summary>
    public void OpenDetailsScreen(TournamentPlayer player, int rank, int points)
    {
        var ui = GameObject.FindObjectOfType<UILogic>();

        DetailsCard.SetInfo(player, rank, points);
        ui.Modal = ModalMode.Dialog;
        HOTween.To(DetailsCard.transform, 0.2f, new TweenParms().Prop("localPosition", DetailsScreenOpenPosition)); ;
        WindowScreen.Open = true;
        ui.ModalBG.GetComponent<tk2dUIItem>().OnClick += this.CloseDetailsScreen;
    }

    public void CloseDetailsScreen()
    {
        var ui = GameObject.FindObjectOfType<UILogic>();
        ui.Modal = ModalMode.Off;
        HOTween.To(DetailsCard.transform, 0.2f, new TweenParms().Prop("localPosition", DetailsScreenClosePosition));
        WindowScreen.Open = false;
        ui.ModalBG.GetComponent<tk2dUIItem>().OnClick -= this.CloseDetailsScreen;
    }

    /// <summary>
    /// A null tournament only clears the selection and leaves the last drawn values on screen.
    /// </summary>
    void SetCurrentTournament(RTTournaments.Tournament tournament)
    {
        CurrentTournament = tournament;
        if (tournament == null)
        {
            return;
        }
        TournamentTime = tournament.Info.DurationSeconds;

        var user = UserManager.Instance.User;
        UpdatePlaceDisplay(user, tournament);

        if (TitleText != null)
        {
            // The max bet gets thousands separators and the min bet does not; MinBet 100 and
            // MaxBet 25000 give "100-25,000".
            TitleText.text = string.Format("{0}-{1:#,###0}", tournament.Info.MinBet, tournament.Info.MaxBet);
        }
    }

    public void ShowCannotConnectScreen()
    {
        ToggleScreen(SCREEN_CANNOT_CONNECT);
    }

    /// <summary>
    /// Wired to TryAgainButton in Start; clicking it runs no code.
    /// </summary>
    private void RetryTournamentRequest()
    {
    }

    /// <summary>
    /// Rank is zero-based. A negative rank skips the result text and prize, but the next value is
    /// still written.
    /// </summary>
    public void SetResults(int rank, long prize, int next)
    {
        if (rank > -1)
        {
            string result = string.Empty;

            if (rank < 5)
            {
                result = ResultStrings[rank];
            }
            else if (rank < 10)
            {
                result = ResultStrings[5];
            }
            else if (rank < 20)
            {
                // Ranks 50 and above match no branch and show an empty result string.
                result = ResultStrings[6];
            }
            else if (rank < 50)
            {
                result = ResultStrings[ResultStrings.Length - 1];
            }

            ResultText.text = result;
            // The displayed place adds one, so rank 7 shows "Very Good!" next to the ordinal form
            // of 8.
            RankValue.text = (rank + 1).Ordinal();

            if (prize > 0)
            {
                PrizeValue.gameObject.SetActive(true);
                PrizeLabel.SetActive(true);
                // The prize is shown with thousands separators; 1234567 becomes "1,234,567". A
                // prize of zero or less hides both the label and the value.
                PrizeValue.text = string.Format("{0:#,###0}", prize);
            }
            else
            {
                PrizeValue.gameObject.SetActive(false);
                PrizeLabel.SetActive(false);
            }
        }

        NextValue.text = next.ToString();
    }

    DateTime LastUpdate;
    int secondsSinceServerUpdate;

    /// <summary>
    /// Refreshes at most once per second of UTC time, in addition to the refreshes triggered by
    /// server updates.
    /// </summary>
    void TryUpdateInterval()
    {
        DateTime now = DateTime.UtcNow;
        if (now - LastUpdate >= TimeSpan.FromSeconds(1))
        {
            LastUpdate = now;
            var user = UserManager.Instance.User;

            UpdatePlaceDisplay(user, CurrentTournament);
        }
    }

    /// <summary>
    /// Returns true when the tournament time is up. Without the timer widgets it only reports that,
    /// drawing nothing.
    /// </summary>
    private bool UpdateTimer(double totalSeconds, TimeSpan tournamentTimeLeft)
    {
        if (TimerBlackBar == null || TimerValue == null || ProgressBar == null)
        {
            return totalSeconds <= 0;
        }

        // Bar width is the elapsed fraction times 160, floored at 0, with a height of 45. With
        // TournamentTime 600 and 450 seconds left, the width is (150 / 600) * 160 = 40.
        TimerBlackBar.dimensions = new Vector2((float)Math.Max(((TournamentTime - totalSeconds) / TournamentTime) * 160, 0), 45);

        bool ended = false;

        if (totalSeconds <= 0)
        {
            TimerValue.text = "Time's Up!";
            TimerValue.color = new Color(255, 150, 0, 255);
            ProgressBar.SetSprite("Timer-Red");
            ended = true;
        }
        // Colour bands: green with zero-padded minutes while more than a quarter of the time is
        // left, yellow while more than 10 seconds are left, a red seconds-only countdown from 10
        // down to 1, and "Time's Up!" below 1. With 600 seconds in total, green lasts until 150
        // seconds remain.
        if (totalSeconds > TournamentTime / 4)
        {
            TimerValue.text = string.Format("{0:00}:{1:00}", tournamentTimeLeft.Minutes, tournamentTimeLeft.Seconds);
            TimerValue.color = new Color(255, 255, 255, 255);
            ProgressBar.SetSprite("Timer-Green");
        }
        else if (totalSeconds > 10)
        {
            TimerValue.text = string.Format("{0}:{1:00}", tournamentTimeLeft.Minutes, tournamentTimeLeft.Seconds);
            TimerValue.color = new Color(255, 255, 0, 255);
            ProgressBar.SetSprite("Timer-Yellow");
        }
        else if (totalSeconds >= 1)
        {
            TimerValue.text = string.Format("{0}", tournamentTimeLeft.Seconds);
            TimerValue.color = new Color(255, 0, 0, 255);
            ProgressBar.SetSprite("Timer-Red");
        }
        else
        {
            TimerValue.text = "Time's Up!";
            TimerValue.color = new Color(255, 150, 0, 255);
            ProgressBar.SetSprite("Timer-Red");
            ended = true;
        }

        // The secondary timer copies whatever text and colour the main timer ended up with.
        TimerNextValue.text = TimerValue.text;
        TimerNextValue.color = TimerValue.color;

        return ended;
    }

    /// <summary>
    /// Main refresh, called from the server events, the one-second tick and SetCurrentTournament.
    /// It updates the prize, timer and counts, then decides between the waiting subscreen, the
    /// spin-to-rank subscreen and the three ladder cards.
    /// </summary>
    protected void UpdatePlaceDisplay(User user, RTTournaments.Tournament tournament)
    {
        if (tournament == null)
        {
            return;
        }

        PrizeRewardValue = tournament.PrizeTotal;

        UpdateTimer(tournament.SecondsRemaining, TimeSpan.FromSeconds(tournament.SecondsRemaining));

        if (NextValue != null)
        {
            NextValue.text = tournament.SecondsRemaining.ToString();
        }

        if (PlayerAmount != null)
        {
            PlayerAmount.text = tournament.PlayerCount.ToString();
        }

        // An inactive tournament is shown as waiting, with the remaining seconds in the waiting
        // subscreen.
        var isMaintenance = !tournament.Active;

        if (WaitingSubscreen != null)
        {
            WaitingSubscreen.SetActive(isMaintenance);
        }

        if (isMaintenance && WaitingSubcreenTime != null)
        {
            WaitingSubcreenTime.text = tournament.SecondsRemaining.ToString();
        }

        // The player has no ladder position yet (a negative position) while the tournament is
        // running, so the spin-to-rank prompt is shown instead of cards.
        bool isSpinToRank = tournament.PlayerPosition < 0 && !isMaintenance;

        if (SpinToRankSubscreen != null)
        {
            SpinToRankSubscreen.SetActive(isSpinToRank);

            if (MinBetText != null && MinBetAmount != null)
            {
                MinBetAmount.gameObject.SetActive(false);
                MinBetText.gameObject.SetActive(false);

                // The min bet comes from the first tournament in the manager's list, not from the
                // tournament passed in. Both labels stay hidden if that list is empty.
                var tournaments = RTTournamentManager.Instance.GetAllTournaments();
                if (tournaments != null && tournaments.Length > 0)
                {
                    var tourney = tournaments[0];
                    if (tourney != null)
                    {
                        MinBetAmount.gameObject.SetActive(true);
                        MinBetText.gameObject.SetActive(true);
                        MinBetAmount.text = tourney.Info.MinBet + "";
                    }
                }
            }
        }

        // Neither subscreen leaves room for the ladder, so the cards are hidden and nothing else
        // is drawn.
        if (isSpinToRank || isMaintenance)
        {
            HidePlayerCards();
            return;
        }

        var leaderCards = tournament.LocalPlayers;
        // By default the player sits in the last slot, with nearby entrants above. If the player
        // is in the top three, the global Leaders list is used from rank 0 and the player's slot
        // matches their position.
        int myIndex = 2;
        int firstLeaderboardRank = tournament.PlayerPosition - (PlayerCards.Length - 1);
        if (tournament.PlayerPosition >= 0 && tournament.PlayerPosition < PlayerCards.Length)
        {
            firstLeaderboardRank = 0;
            myIndex = tournament.PlayerPosition;
            leaderCards = tournament.Leaders;
        }
        else if (leaderCards != null && leaderCards.Count > PlayerCards.Length - 1)
        {
            // Otherwise at most two local entries are kept, taken from the range that ends just
            // before the last entry. With five entries and position 10, entries 2 and 3 fill slots
            // 0 and 1 as ranks 8 and 9, and slot 2 is "You" at rank 10.
            leaderCards = leaderCards.GetRange(leaderCards.Count - PlayerCards.Length, PlayerCards.Length - 1);
        }

        for (int i = 0; i < PlayerCards.Length; i++)
        {
            // The player's own slot is drawn only when some entrant list exists. If the list is
            // null, every slot, including the player's, is hidden.
            if (leaderCards != null && i == myIndex)
            {
                PlayerCards[i].gameObject.SetActive(true);

                TournamentPlayer player = new TournamentPlayer();
                player.Name = "You";
                player.FacebookId = RTTournamentManager.Instance.FBId;

                // Passing true lets the card compare this position with the last one it saw and
                // flash on a rank gain.
                PlayerCards[i].SetInfo(player, tournament.PlayerPosition, (int)tournament.PlayerScore, true);
            }
            else if (leaderCards == null || i >= leaderCards.Count)
            {
                // Slots past the end of the entrant list are hidden, for example with only one
                // leader in a fresh tournament.
                PlayerCards[i].gameObject.SetActive(false);
            }
            else
            {
                TournamentEntrant leaderEntry = leaderCards[i];

                PlayerCards[i].gameObject.SetActive(true);

                TournamentPlayer player = new TournamentPlayer();
                player.Name = leaderEntry.Name;
                player.FacebookId = leaderEntry.FBId;

                // In the top-three case this skips the player's own index, so the Leaders entry at
                // that index is replaced by the "You" card.
                PlayerCards[i].SetInfo(player, firstLeaderboardRank + i, (int)leaderEntry.Score, false);
            }
        }
    }

    public bool IsOpen()
    {
        return Open;
    }

    private void HidePlayerCards()
    {
        foreach (var card in PlayerCards)
        {
            card.gameObject.SetActive(false);
        }
    }
}

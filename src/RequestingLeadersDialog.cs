/*
 * Subscribes to the manager's weekly leaderboard event, then either connects or requests the
 * leaderboard. When the data arrives it closes itself and queues one of three dialogs. Close
 * removes the handler, so one answer opens at most one follow-up dialog.
 */
using System;
using RTTournaments;

/// <summary>
/// Waits for the weekly leaderboard, then gives way to the dialog it calls for: last week's
/// jackpot, else last week's other prizes, else this week's leaders.
/// </summary>
public class RequestingLeadersDialog : DialogView
{
    public tk2dUIItem CloseButton;

    void Awake()
    {
        if (CloseButton != null)
        {
            CloseButton.OnClick += Close;
        }
    }

    public void Init()
    {
        RTTournamentManager.Instance.OnWeeklyLeaderboardReceived += OnLeaderboardReceived;
        // When not connected, only Connect is called; this dialog sends no weekly request on that
        // path.
        if (!RTTournamentManager.Instance.IsConnected)
        {
            RTTournamentManager.Instance.Connect();
        }
        else
        {
            RTTournamentManager.Instance.RequestWeeklyLeaderboard();
        }
    }

    public override void Close()
    {
        RTTournamentManager.Instance.OnWeeklyLeaderboardReceived -= OnLeaderboardReceived;
        base.Close();
    }

    private void OnLeaderboardReceived(WeeklyLeaderboardData data)
    {
        // UILogic is looked up before Close, so the follow-up dialog can still be queued after
        // this one goes.
        UILogic logic = FindObjectOfType<UILogic>();
        // Close unsubscribes first, so a later leaderboard cannot queue a second dialog.
        Close();
        if (logic == null)
        {
            return;
        }
        // A missing last week or missing claims becomes an empty array, which leads to the plain
        // leaders dialog.
        CreditClaim[] claims = data.Last != null && data.Last.Claims != null ? data.Last.Claims : new CreditClaim[0];
        // The match is case-sensitive and takes precedence over other claims; one id containing
        // "jackpot" is enough.
        if (Array.Exists(claims, c => c.Id.Contains("jackpot")))
        {
            LeadersJackpotDialog jackpot = logic.DialogManager.CreateDialog<LeadersJackpotDialog>("LeadersJackpotDialog");
            jackpot.Init(data);
            logic.DialogManager.Queue(jackpot);
        }
        else if (claims.Length > 0)
        {
            LeadersSummaryDialog summary = logic.DialogManager.CreateDialog<LeadersSummaryDialog>("LeadersSummaryDialog");
            summary.Init(data);
            logic.DialogManager.Queue(summary);
        }
        else
        {
            WeeklyLeadersDialog leaders = logic.DialogManager.CreateDialog<WeeklyLeadersDialog>("LeadersDialog");
            leaders.Init(data);
            logic.DialogManager.Queue(leaders);
        }
    }
}

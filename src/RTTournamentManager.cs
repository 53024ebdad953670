/*
 * A lazily created singleton wraps one TournamentClient, subscribes to its events once and
 * re-raises each through UnityRunner.QueueAction. Connect resolves a player name (Facebook first
 * name or a name built from the user id) and queues TryConnection. TryConnection reschedules
 * itself every ten seconds while the name is still null, and a failed connect or a disconnect
 * schedules the same retry. A successful connect joins as the current user, and Rejoin repeats
 * that join. The remaining members forward queries and spin results to the client and gate display
 * on experiment values.
 */
using System;
using System.Collections;

using Engine;
using RTTournaments;
using Tournament = RTTournaments.Tournament;

using UnityEngine;
using UnityEngine.Networking;

public class RTTournamentManager
{
    /// <summary>
    /// Delay used by DelayedReconnect after a failed connect, after a disconnect, and while
    /// PlayerName is still null.
    /// </summary>
    private const float CONNECTION_RETRY_SECONDS = 10f;

    private static RTTournamentManager _Instance;
    /// <summary>
    /// Private, so Instance is the only way to get an object; the handlers attached here stay for
    /// its whole life.
    /// </summary>
    private RTTournamentManager()
    {
        Client = new TournamentClient();
        Client.OnConnected += OnClientConnected;
        Client.OnDisconnected += this.OnClientDisconnected;
        Client.OnNewTournaments += this.OnClientNewTournaments;
        Client.OnTournamentStarted += this.OnClientTournamentStarted;
        Client.OnTournamentUpdated += this.OnClientTournamentUpdated;
        Client.OnTournamentEnded += this.OnClientTournamentEnded;
        Client.OnWeeklyLeaderboardPosition += this.OnClientWeeklyLeaderboardReceived;
    }

    public event Action<bool> OnConnected;
    public event Action OnDisconnected;
    public event Action OnNewTournaments;
    public event Action<Tournament> OnTournamentStarted;
    public event Action<Tournament> OnTournamentUpdated;
    public event Action<Tournament, int, long> OnTournamentEnded;
    public event Action<WeeklyLeaderboardData> OnWeeklyLeaderboardReceived;

    public string IPAddress { get; set; }
    private TournamentClient Client { get; set; }

    public string PlayerName { get; private set; }
    public string FBId { get; private set; }

    private static string[] GenericNames { get; set; }

    public static RTTournamentManager Instance { get { return _Instance ?? (_Instance = new RTTournamentManager()); } }

    public void Rejoin()
    {
        StatsManager.Instance.QuickEvent("rtTournamentRejoin");

        // Re-join after a server crash
        User user = UserManager.Instance.User;
        Client.JoinAs(user.UserID,
                      this.PlayerName,
                      user.Stats.PayerStatusVerified,
                      this.FBId,
                      user.GetVIPTierIndex(),
                      PlatformConstants.GAME_VERSION);
    }

    #region Server Hooks
    private void OnClientWeeklyLeaderboardReceived(WeeklyLeaderboardData data)
    {
        // Unlike the tournament hooks, the listener check happens when the queued action runs, so
        // a handler added before then still receives this data.
        UnityRunner.Instance.QueueAction(() => {
            if (this.OnWeeklyLeaderboardReceived != null) {
                this.OnWeeklyLeaderboardReceived(data);
            }
        });
    }

    public void RequestWeeklyLeaderboard()
    {
        if (Client != null) {
            Client.RequestWeeklyLeaderboard();
        }
    }

    public void ClaimReward(string claimId)
    {
        if (Client != null) {
            Client.Claim(claimId);
        }
    }

    /// <summary>
    /// The subscriber check runs before queueing, so where none listens yet, a handler added
    /// before dispatch is not called for this event; the handlers are read again at dispatch, as
    /// one may have gone meanwhile (a machine's tournament window).
    /// </summary>
    private void OnClientNewTournaments()
    {
        if (this.OnNewTournaments != null) {
            UnityRunner.Instance.QueueAction(() => {
                this.OnNewTournaments?.Invoke();
            });
        }
    }

    /// <summary>
    /// Uses the same pattern as OnClientNewTournaments: nothing is queued unless a listener exists
    /// when the client event fires.
    /// </summary>
    private void OnClientTournamentStarted(Tournament tournament)
    {
        if (this.OnTournamentStarted != null) {
            UnityRunner.Instance.QueueAction(() => {
                this.OnTournamentStarted?.Invoke(tournament);
            });
        }
    }

    private void OnClientTournamentUpdated(Tournament tournament)
    {
        if (this.OnTournamentUpdated != null) {
            UnityRunner.Instance.QueueAction(() => {
                this.OnTournamentUpdated?.Invoke(tournament);
            });
        }
    }

    private void OnClientTournamentEnded(Tournament tournament, int position, long winAmount)
    {
        if (this.OnTournamentEnded != null) {
            UnityRunner.Instance.QueueAction(() => {
                // Position and win amount are passed through unchanged from the client.
                this.OnTournamentEnded?.Invoke(tournament, position, winAmount);
            });
        }
    }

    private void OnClientConnected(bool success)
    {
        // The join or retry is decided first, and listeners learn the result afterwards in the
        // same queued action.
        UnityRunner.Instance.QueueAction(() => {
            if (success) {
                StatsManager.Instance.QuickEvent("rtTournamentConnect");

                User user = UserManager.Instance.User;
                Client.JoinAs(user.UserID,
                              this.PlayerName,
                              user.Stats.PayerStatusVerified,
                              this.FBId,
                              user.GetVIPTierIndex(),
                              PlatformConstants.GAME_VERSION);
            } else {
                // A failed connect retries after CONNECTION_RETRY_SECONDS; TryConnection then
                // re-checks every guard.
                UnityRunner.Instance.StartCoroutine(this.DelayedReconnect());
            }

            if (this.OnConnected != null) {
                this.OnConnected(success);
            }
        });
    }

    private void OnClientDisconnected()
    {
        UnityRunner.Instance.QueueAction(() => {

            StatsManager.Instance.QuickEvent("rtTournamentDisconnect");
            // Every disconnect schedules a reconnect; if something reconnected in the meantime,
            // TryConnection returns at its IsConnected check.
            UnityRunner.Instance.StartCoroutine(this.DelayedReconnect());

            if (this.OnDisconnected != null) {
                this.OnDisconnected();
            }
        });
    }
    #endregion

    #region Connection
    /// <summary>
    /// Only a missing name reschedules. A null client, an empty IPAddress or an existing connection
    /// end the retry loop here.
    /// </summary>
    private void TryConnection()
    {
        if (this.Client == null) {
            return;
        }

        if (string.IsNullOrEmpty(IPAddress)) {
            return;
        }

        if (Client.IsConnected) {
            return;
        }

        if (PlayerName != null) {
            StatsManager.Instance.QuickEvent("rtTournamentAttemptedConnection");
            // The port is fixed here; only the address comes from IPAddress.
            Client.Connect(IPAddress, 43321);
        } else {
            UnityRunner.Instance.StartCoroutine(this.DelayedReconnect());
        }
    }

    private IEnumerator DelayedReconnect()
    {
        yield return new WaitForSeconds(CONNECTION_RETRY_SECONDS);
        this.TryConnection();
    }

    // Unfortunately, FB data is provided separately so we can't be sure we have it on 
    // the first try, so we'll have to keep trying names until we're... 'lucky'
    private void GetOrGenerateUserName(Action<string> onSuccess)
    {
        // 1. Try to get the FB name, and if this doesnt go through or hits some exception
        // we can default to a generated username
        if (Facebook.Unity.FB.IsLoggedIn) {
            // The response arrives later through the callback, so PlayerName can still be null
            // when the first queued TryConnection runs; that run then falls into the delayed
            // retry.
            Facebook.Unity.FB.API("me?fields=id,first_name",
                                  Facebook.Unity.HttpMethod.GET,
                                  result => {
                    
                                      if (string.IsNullOrEmpty(result.Error)) {
                                          var dict = result.ResultDictionary;
                                          if (dict == null) {
                                              onSuccess(GenerateDeterministicName());
                                              return;
                                          }

                                          // FBId is stored before the name is checked, so it is
                                          // kept even when the generated name is used.
                                          this.FBId = dict["id"] as string;

                                          // Sometimes FB name does come back, but is null since they dont have one
                                          string fbName = dict["first_name"] as string;
                                          // An empty first name falls back to the same generated
                                          // name used when Facebook is unavailable.
                                          if (string.IsNullOrEmpty(fbName)) {
                                              fbName = GenerateDeterministicName();
                                          }
                                          onSuccess(fbName);
                                      } else {
                                          onSuccess(GenerateDeterministicName());
                                      }
                                  });
        }
        // Otherwise we're using a random username
        else {
            onSuccess(GenerateDeterministicName());
        }
    }

    /// Random Name Generation! Based on HashCode of user so that it's consistent
    private static string GenerateDeterministicName()
    {
        // The comma-separated list is loaded from Resources once and cached in a static field for
        // later calls.
        if (GenericNames == null) {
            var namesAsset = Resources.Load("GenericNames") as TextAsset;
            GenericNames = namesAsset.text.Split(',');
        }

        User user = UserManager.Instance.User;

        // Deterministic seed based on User since UserID is really just a GUID.
        int seed = user.UserID.GetHashCode();

        // Make it positive so our mods give us positive numbers only
        if (seed < 0) {
            // Flipping the sign keeps both modulo results non-negative for normal hash values.
            seed *= -1;
        }
        // Example: hash -123456 becomes 123456, the suffix is "456", and with 100 names the index
        // is 56, giving GenericNames[56] + "456". The same UserID gives the same name whenever the
        // hash is stable.
        string userNumber = (seed % 1000).ToString();
        string name = GenericNames[(seed % GenericNames.Length)] + userNumber;

        return name;
    }

    public void Connect()
    {
        // First, get or generate a name
        if (string.IsNullOrEmpty(PlayerName)) {
            // The callback runs at once when Facebook is not logged in, or later once the Graph
            // call answers.
            GetOrGenerateUserName(name => {
                this.PlayerName = name;
            });
        }

        // then try to connect, which retries later if the name isn't ready yet
        UnityRunner.Instance.QueueAction(() => {
            // If the name is not set yet, this run falls through to DelayedReconnect instead of
            // connecting.
            this.TryConnection();
        });
    }

    public void Disconnect()
    {
        if (Client.IsConnected) {
            Client.Disconnect();
        }
    }
    #endregion

    #region Delegated Methods
    /// <summary>
    /// These forwarders rely on Client, which is assigned in the constructor.
    /// </summary>
    public Tournament[] GetAllTournaments()
    {
        return this.Client.GetAllTournaments();
    }

    public Tournament GetTournamentForBet(int betAmount)
    {
        return this.Client.GetTournamentForBet(betAmount);
    }

    public void RequestPosition(string tournamentId)
    {
        this.Client.RequestPosition(tournamentId, true, true);
    }

    public bool IsConnected
    {
        get { return this.Client.IsConnected; }
    }
    #endregion

    #region Utility Methods
    public bool CanShow(UserManager userManager) {
        // Needs CanConnect plus an RTTournaments experiment value of at least 2; weekly leaders
        // below need WeeklyLeaders of at least 1.
        return CanConnect(userManager) && userManager.GetExperiment("RTTournaments") > 1;
    }

    public bool CanShowWeeklyLeaders(UserManager userManager) {
        return CanConnect(userManager) && userManager.GetExperiment("WeeklyLeaders") > 0;
    }

    public bool CanConnect(UserManager userManager)
    {
        User user = userManager.User;

        // Users holding at least 5,000,000 credits without PayerStatus are excluded. For example,
        // 6,000,000 credits with PayerStatus false makes CanConnect return false.
        bool isPayer = user.Credits >= 5000000 && !user.Stats.PayerStatus;
        return !string.IsNullOrEmpty(IPAddress) && userManager.GetExperiment("RTTournamentsMaster") > 0 && !isPayer;
    }

    public void TryPostResults(Spin spin)
    {
        if (spin == null) {
            return;
        }

        // A null spin posts nothing; otherwise the bet is cast to int and the award to long before
        // forwarding.
        this.TryPostResults((int)spin.BetAmount, (long)spin.GetCreditsAwarded());
    }

    public void TryPostResults(int betAmount, long creditsWon)
    {
        if (this. Client == null) {
            return;
        }

        // Results sent while disconnected are dropped rather than queued for later.
        if (!Client.IsConnected) {
            return;
        }

        // The user's current credit balance is sent along with each bet and win.
        Client.UpdateRank(betAmount, creditsWon, (long)UserManager.Instance.User.Credits);
    }
    #endregion
}

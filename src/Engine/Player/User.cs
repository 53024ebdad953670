using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Engine
{
    /// <summary>
    /// The player: resources (credits and experience among them), the bet, the level reached, flags,
    /// strings and dates kept by the game, and the collections of the meta features. Everything
    /// public is saved; credits, experience and the level are derived and not saved twice.
    /// </summary>
    public class User
    {
        public const string CreditsResource = "Credits";
        public const string ExpResource = "Exp";
        public const double DailyBonusBaseMinutes = 60;

        /// <summary>
        /// Share of each bet that feeds a machine tournament's reward pool.
        /// </summary>
        public const double TournamentPoolShareOfBet = 0.1;

        private Level level;

        public User()
        {
            Resources = new Dictionary<string, Resource>();
            Flags = new Dictionary<string, bool>();
            Strings = new Dictionary<string, string>();
            Dates = new Dictionary<string, DateTime>();
            Stats = new Stats();
            BuffManager = new BuffManager();
            Challenges = new Dictionary<string, ChallengeData>();
            PendingIncentives = new List<Incentive>();
            PendingLinkIncentives = new List<LinkIncentive>();
            CollectedIncentives = new List<string>();
            SaleTimestamps = new Dictionary<string, DateTime>();
            AdUnitLoadMap = new Dictionary<string, bool>();
            PendingGiftSends = new Dictionary<string, DateTime>();
            FBFriends = new Dictionary<string, FBFriend>();
            FeaturedMachines = new List<string>();
            SweepstakeCounts = new Dictionary<string, int>();
            PotentiallyUnconsumedSkus = new Dictionary<string, LeftOverPurchase>();
            LocalMailBoxItemsClaimed = new List<string>();
            ActiveLocalMailBoxItems = new List<string>();
            ActivePromotionalEvents = new List<string>();
            ScheduledPromotionalEvents = new List<string>();
            SeenPromotionalEvents = new List<string>();
            MachineProgressions = new Dictionary<string, MachineProgressionData>();
            UsedFTUESeeds = new List<uint>();
            PiggyBanksPurchased = new Dictionary<string, int>();
            PurchaseCounts = new Dictionary<string, int>();
            UserModHistory = new List<int>();
            TournamentCollection = new TournamentCollection();
            ViewedHelpMachines = new List<string>();
            BetMultiplier = 1;
            CurrentLobby = 1;
            HighestGrantedLevel = 1;
            LastCollection = DateTime.MinValue;
        }

        /// <summary>
        /// Old and new credits, raised when credits change through this class.
        /// </summary>
        public event Action<double, double> OnCreditsChanged;

        public string UserID;
        public string LegacyUserId;
        public string RocketID;
        public List<string> RocketIDs;
        public string CurrentVersion;

        public Dictionary<string, Resource> Resources;
        public Dictionary<string, bool> Flags;
        public Dictionary<string, string> Strings;
        public Dictionary<string, DateTime> Dates;
        public Stats Stats;
        public BuffManager BuffManager;

        public double BetAmount;
        public double AnteAmount;
        public int BetMultiplier;
        public int HighestGrantedLevel;

        public bool IsFBUser;
        public bool MuteAll;
        public bool MuteMusic;
        public bool MuteSound;
        public bool TurboSpin;
        public bool QuickAutoSpin;
        public bool AutoDownloadDisabled;
        public bool TournamentsDisabled;
        public bool InThirdPartySession;
        public bool HasInitializedThirdPartySession;

        public int CurrentLobby;
        public double LastLobbyPosition;
        public bool LobbyPositionSaved;
        public DateTime LastCollection;
        public SlotMachine.ManagedMode ResultMode;

        public Dictionary<string, ChallengeData> Challenges;
        public List<Incentive> PendingIncentives;
        public List<LinkIncentive> PendingLinkIncentives;
        public List<string> CollectedIncentives;
        public Dictionary<string, DateTime> SaleTimestamps;
        public Dictionary<string, bool> AdUnitLoadMap;
        public Dictionary<string, DateTime> PendingGiftSends;
        public Dictionary<string, FBFriend> FBFriends;
        public List<string> FeaturedMachines;
        public List<string> RandomizedPersistedLobbyOrdering;
        public Dictionary<string, int> SweepstakeCounts;
        public int SweepstakesMaxBetRunningTotal;
        public Dictionary<string, LeftOverPurchase> PotentiallyUnconsumedSkus;
        public List<string> LocalMailBoxItemsClaimed;
        public List<string> ActiveLocalMailBoxItems;
        public List<string> ActivePromotionalEvents;
        public List<string> ScheduledPromotionalEvents;
        public List<string> SeenPromotionalEvents;
        public Dictionary<string, MachineProgressionData> MachineProgressions;
        public List<uint> UsedFTUESeeds;
        public double MoneyInThePiggyBank;
        public Dictionary<string, int> PiggyBanksPurchased;
        public Dictionary<string, int> PurchaseCounts;
        public List<int> UserModHistory;
        public TournamentCollection TournamentCollection;
        public List<string> ViewedHelpMachines;

        /// <summary>
        /// The bundle config of this run, loaded at start; not saved.
        /// </summary>
        [JsonIgnore]
        public BundleConfig LastBundleConfig { get; set; }

        [JsonIgnore]
        public double Credits
        {
            get { return GetResource(CreditsResource).Count; }
            set { SetResource(CreditsResource, value); }
        }

        [JsonIgnore]
        public double Exp
        {
            get { return GetResource(ExpResource).Count; }
            set { SetResource(ExpResource, value); }
        }

        /// <summary>
        /// The level that the experience reached when UpdateLevel last ran.
        /// </summary>
        [JsonIgnore]
        public Level Level
        {
            get
            {
                if (level == null)
                {
                    UpdateLevel();
                }
                return level;
            }
        }

        [JsonIgnore]
        public double BetPlusAnteAmount
        {
            get { return BetAmount + AnteAmount; }
        }

        /// <summary>
        /// Minutes between two collections of the bonus, shortened or stretched by an event's
        /// DailyBonusTimeMultiplier.
        /// </summary>
        [JsonIgnore]
        public double DailyBonusMinuteDuration
        {
            get { return DailyBonusBaseMinutes * GetMultiplier("DailyBonusTimeMultiplier"); }
        }

        /// <summary>
        /// The part of the collected bonus that an event's DailyBonusCreditMultiplier adds.
        /// </summary>
        [JsonIgnore]
        public double DailyBonusCreditBuff
        {
            get { return Math.Round(Level.DailyBonus * (GetMultiplier("DailyBonusCreditMultiplier") - 1)); }
        }

        #region Resources

        /// <summary>
        /// The stored resource of that name, created at zero when the user has none.
        /// </summary>
        public Resource GetResource(string name)
        {
            Resource resource;
            if (!Resources.TryGetValue(name, out resource) || resource == null)
            {
                resource = new Resource { Name = name, Count = 0 };
                Resources[name] = resource;
            }
            return resource;
        }

        public void SetResource(string name, double count)
        {
            Resource resource = GetResource(name);
            double old = resource.Count;
            resource.Count = count;
            CountChanged(name, old, count);
        }

        /// <summary>
        /// Adds the resource's count to the user's (a negative count spends). A spend that would
        /// leave less than zero is refused and changes nothing.
        /// </summary>
        public bool UpdateResource(Resource delta)
        {
            if (delta == null || string.IsNullOrEmpty(delta.Name))
            {
                return false;
            }
            Resource resource = GetResource(delta.Name);
            double old = resource.Count;
            if (delta.Count < 0 && old + delta.Count < 0)
            {
                return false;
            }
            resource.Count = old + delta.Count;
            CountChanged(delta.Name, old, resource.Count);
            return true;
        }

        public void UpdateResources(IEnumerable<Resource> deltas)
        {
            foreach (Resource delta in deltas)
            {
                UpdateResource(delta);
            }
        }

        private void CountChanged(string name, double old, double count)
        {
            if (name == CreditsResource && old != count && OnCreditsChanged != null)
            {
                OnCreditsChanged(old, count);
            }
        }

        private double GetMultiplier(string name)
        {
            Resource resource;
            return Resources.TryGetValue(name, out resource) && resource.Count > 0 ? resource.Count : 1;
        }

        public void GrantWinPoints(double points)
        {
            UpdateResource(new Resource { Name = "WinPoints", Count = points });
        }

        #endregion

        #region Flags, strings, dates

        public bool HasFlag(string name)
        {
            bool value;
            return Flags.TryGetValue(name, out value) && value;
        }

        public void SetFlag(string name)
        {
            Flags[name] = true;
        }

        public void UnsetFlag(string name)
        {
            Flags.Remove(name);
        }

        public bool HasString(string name)
        {
            return Strings.ContainsKey(name);
        }

        public string GetString(string name)
        {
            string value;
            return Strings.TryGetValue(name, out value) ? value : null;
        }

        public void SetString(string name, string value)
        {
            Strings[name] = value;
        }

        public void UnsetString(string name)
        {
            Strings.Remove(name);
        }

        public DateTime? GetDate(string name)
        {
            DateTime value;
            return Dates.TryGetValue(name, out value) ? value : (DateTime?)null;
        }

        public void SetDate(string name, DateTime value)
        {
            Dates[name] = value;
        }

        #endregion

        #region Bet and level

        public void SetBet(double betAmount, double anteAmount = 0)
        {
            BetAmount = betAmount;
            AnteAmount = anteAmount;
        }

        /// <summary>
        /// Reads the level from the experience through the level table of GameConfig.
        /// </summary>
        public void UpdateLevel()
        {
            level = GameConfig.Instance.CalculateLevelForExp(Exp).Level;
        }

        /// <summary>
        /// Grants the rewards of every level reached since the highest one granted (credits, and the
        /// level's resource grant) and returns whether there was one. With updateLevel the level is
        /// first read again from the experience.
        /// </summary>
        public bool CheckLevelUp(bool updateLevel = true)
        {
            if (updateLevel)
            {
                UpdateLevel();
            }
            if (Level.LevelNum <= HighestGrantedLevel)
            {
                return false;
            }
            foreach (Level reached in GameConfig.Instance.Levels.Where(l => l.LevelNum > HighestGrantedLevel && l.LevelNum <= Level.LevelNum))
            {
                UpdateResource(new Resource { Name = CreditsResource, Count = reached.CreditGrant });
                if (!string.IsNullOrEmpty(reached.ResourceGrant) && reached.ResourceGrantAmount > 0)
                {
                    UpdateResource(new Resource { Name = reached.ResourceGrant, Count = reached.ResourceGrantAmount });
                }
            }
            HighestGrantedLevel = Level.LevelNum;
            return true;
        }

        /// <summary>
        /// Experience a spin at this bet earns at the current level.
        /// </summary>
        public double GetExpRewardForSpin(double bet, double multiplier)
        {
            return bet * Level.ExpSpinMultiplier * multiplier;
        }

        /// <summary>
        /// Collects the timed bonus when it is due: the level's bonus plus the event buff, added to
        /// the credits. Null while the bonus is not ready.
        /// </summary>
        public Resource CollectBonus()
        {
            DateTime now = DateTime.Now;
            if (now - LastCollection < TimeSpan.FromMinutes(DailyBonusMinuteDuration))
            {
                return null;
            }
            LastCollection = now;
            var bonus = new Resource { Name = CreditsResource, Count = Level.DailyBonus + DailyBonusCreditBuff };
            UpdateResource(bonus);
            return bonus.DeepCopy();
        }

        #endregion

        #region Jackpots

        public double GetJackpot(string machineName, string jackpotName, double defaultValue = 0)
        {
            Resource resource;
            return Resources.TryGetValue(JackpotKey(machineName, jackpotName), out resource) ? resource.Count : defaultValue;
        }

        public void ResetJackpot(string machineName, string jackpotName)
        {
            SetResource(JackpotKey(machineName, jackpotName), 0);
        }

        /// <summary>
        /// Starts the jackpots of every progressive machine (at their reset value, where one is
        /// below it), and resets a grand jackpot that went over its cap, as if another player won
        /// it: that win is returned.
        /// </summary>
        public List<JackpotCounterInfo> InitJackpotCounters()
        {
            var won = new List<JackpotCounterInfo>();
            foreach (ProgressiveJackpotConfig config in GameConfig.Instance.ProgressiveJackpotConfigs)
            {
                foreach (string name in JackpotNames)
                {
                    GetResource(JackpotKey(config.Machine, name));
                }
                foreach (ProgressiveJackpotTier tier in config.Jackpots.Where(t => GetJackpot(config.Machine, t.Name) < t.ResetValue))
                {
                    SetResource(JackpotKey(config.Machine, tier.Name), tier.ResetValue);
                }
                double grand = GetJackpot(config.Machine, "GrandJackpot");
                if (config.GrandJackpotCap > 0 && grand > config.GrandJackpotCap)
                {
                    won.Add(new JackpotCounterInfo { MachineName = config.Machine, JackpotName = "GrandJackpot", JackpotValue = grand });
                    ResetJackpot(config.Machine, "GrandJackpot");
                }
            }
            return won;
        }

        /// <summary>
        /// Starts a progressive jackpot event at a random amount between min and max.
        /// </summary>
        public void InitProgressiveJackpotEvent(double minAmount, double maxAmount, double chance)
        {
            SetResource("ProgressiveJackpotEventAmount", Math.Round(minAmount + new Random().NextDouble() * (maxAmount - minAmount)));
            SetResource("ProgressiveJackpotEventChance", chance);
        }

        public static readonly string[] JackpotNames = { "MiniJackpot", "MajorJackpot", "GrandJackpot" };

        public static string JackpotKey(string machineName, string jackpotName)
        {
            return machineName + "_" + jackpotName;
        }

        #endregion

        #region Tournaments

        /// <summary>
        /// No machine (a tournament window not set to one) has none.
        /// </summary>
        public bool HasTournamentForMachine(string id)
        {
            return id != null && TournamentCollection.Tournaments.ContainsKey(id);
        }

        public Tournament GetTournamentForMachine(string id)
        {
            Tournament tournament;
            return TournamentCollection.Tournaments.TryGetValue(id, out tournament) ? tournament : null;
        }

        public bool HasTournamantStarted(string id)
        {
            var tournament = GetTournamentForMachine(id);
            return tournament != null && DateTime.UtcNow >= tournament.StartTime;
        }

        public bool HasTournamantExpired(string id)
        {
            var tournament = GetTournamentForMachine(id);
            return tournament != null && DateTime.UtcNow >= tournament.StartTime + tournament.Duration;
        }

        /// <summary>
        /// Zero-based place of the player among the opponents by score.
        /// </summary>
        public int GetPlaceInTournament(string id)
        {
            var tournament = GetTournamentForMachine(id);
            if (tournament == null)
            {
                return -1;
            }
            return tournament.Opponents.Count(o => o.CurrentScore > tournament.UserCurrentScore);
        }

        /// <summary>
        /// Counts a spin in the running tournament of the machine: the win is the score, and a
        /// part of the bet feeds the reward pool.
        /// </summary>
        public void RecordSpin(string id, double bet, double win, bool bigWin)
        {
            var tournament = GetTournamentForMachine(id);
            if (tournament == null || !HasTournamantStarted(id) || HasTournamantExpired(id))
            {
                return;
            }
            tournament.UserCurrentScore += win;
            tournament.UserCurrentSpend += bet;
            tournament.UserCurrentSpins++;
            tournament.CurrentRewardPool += bet * TournamentPoolShareOfBet;
            if (win > 0)
            {
                tournament.HasWonOneSpin = true;
            }
        }

        /// <summary>
        /// Ids of the tournaments that have ended (TournamentManager drops each once completed).
        /// </summary>
        public List<string> UpdateTournaments()
        {
            return TournamentCollection.Tournaments.Keys.Where(HasTournamantExpired).ToList();
        }

        /// <summary>
        /// Settles an ended tournament: credits by place from the pool (shares from the machine's
        /// TournamentConfig), a medal, a line of history. Returns the credits granted.
        /// </summary>
        public double GrantTournamentReward(string id)
        {
            var tournament = GetTournamentForMachine(id);
            if (tournament == null)
            {
                return 0;
            }
            int place = GetPlaceInTournament(id);
            TournamentConfig config = GameConfig.Instance.GetTournamentConfigForMachine(id);
            double reward = config == null ? 0 : Math.Ceiling(tournament.CurrentRewardPool * config.GetRewardShare(place));
            UpdateResource(new Resource { Name = CreditsResource, Count = reward });
            int medal = TournamentConfig.MedalIndex(place);
            if (medal >= 0)
            {
                while (TournamentCollection.Stats.Count <= medal)
                {
                    TournamentCollection.Stats.Add(0);
                }
                TournamentCollection.Stats[medal]++;
            }
            TournamentCollection.History.Insert(0, new TournamentHistoryEntry { Place = place, Prize = reward, Game = id, Date = DateTime.Now });
            return reward;
        }

        #endregion

        #region Purchases and piggy bank

        /// <summary>
        /// Counts a purchase of the package; true when it had been bought before.
        /// </summary>
        public bool TrackLastPurchase(string packageName)
        {
            int count;
            bool tracked = PurchaseCounts.TryGetValue(packageName, out count);
            PurchaseCounts[packageName] = count + 1;
            return tracked;
        }

        /// <summary>
        /// The package bought most often, or null before any purchase.
        /// </summary>
        public string GetMostCommonPackageName()
        {
            return PurchaseCounts.OrderByDescending(p => p.Value).Select(p => p.Key).FirstOrDefault();
        }

        /// <summary>
        /// Grants the piggy bank's credits (its package's module grants nothing else), empties the
        /// bank and counts the purchase.
        /// </summary>
        public void CollectMoneyInThePiggyBank(string bankName)
        {
            Credits += MoneyInThePiggyBank;
            MoneyInThePiggyBank = 0;
            int count;
            PiggyBanksPurchased.TryGetValue(bankName, out count);
            PiggyBanksPurchased[bankName] = count + 1;
        }

        #endregion

        #region Setup and saving

        public List<string> GetRocketIDs()
        {
            if (RocketIDs == null)
            {
                RocketIDs = new List<string>();
            }
            if (!string.IsNullOrEmpty(RocketID) && !RocketIDs.Contains(RocketID))
            {
                RocketIDs.Add(RocketID);
            }
            return RocketIDs;
        }

        public void SetViewedHelpForMachine(string machineName)
        {
            if (!ViewedHelpMachines.Contains(machineName))
            {
                ViewedHelpMachines.Add(machineName);
            }
        }

        /// <summary>
        /// Gives a loaded or new user what it lacks: an id, the collections added since it was
        /// saved, an install date, and its level.
        /// </summary>
        public void EnsureSetup(string deviceId)
        {
            if (string.IsNullOrEmpty(UserID))
            {
                UserID = deviceId;
            }
            User blank = new User();
            foreach (var field in typeof(User).GetFields())
            {
                if (!field.IsStatic && !field.IsLiteral && field.GetValue(this) == null && field.GetValue(blank) != null)
                {
                    field.SetValue(this, field.GetValue(blank));
                }
            }
            if (!Stats.InstallDate.HasValue)
            {
                Stats.InstallDate = DateTime.UtcNow;
            }
            if (BetMultiplier <= 0)
            {
                BetMultiplier = 1;
            }
            UpdateLevel();
        }

        /// <summary>
        /// First setup of a new player: starts at the first level with nothing left to grant.
        /// </summary>
        public void SetupNewUser(bool isNewInstall)
        {
            UpdateLevel();
            HighestGrantedLevel = Level.LevelNum;
            if (isNewInstall)
            {
                Stats.InstallDate = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Readies the player for a save. The session's stamps are left as they are: the stats
        /// manager reads LastPlayed as the start of the last session and stamps it after.
        /// </summary>
        public void PrepForSave()
        {
        }

        private static readonly JsonSerializerSettings CopySettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        /// <summary>
        /// A deep copy of everything saved, safe to write on another thread while the game goes on.
        /// </summary>
        public User ToSavableDeepCopy()
        {
            return JsonConvert.DeserializeObject<User>(JsonConvert.SerializeObject(this, CopySettings), CopySettings);
        }

        #endregion
    }

    public class JackpotCounterInfo
    {
        public string MachineName;
        public string JackpotName;
        public double JackpotValue;
    }
}

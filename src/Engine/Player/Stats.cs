/*
 * Holds the player's long-lived statistics next to per-session counters of credits and other
 * resources flowing in and out, keyed by source. The Track methods add into running sums and
 * create a key on its first use. The credit inflow and outflow trackers also record whether the
 * source was a featured machine and set SessionDataFlushed back to false.
 */
using System;
using System.Collections.Generic;

namespace Engine
{
    /// <summary>
    /// The player's lasting statistics (install, purchases, payer status) and the economy counters
    /// of the current session, which StatsManager sends and clears when the session ends.
    /// </summary>
    public class Stats
    {
        public DateTime? InstallDate;
        public DateTime? LastPlayed;
        public DateTime? LastPlayedDay;
        public DateTime? LastPurchase;
        public DateTime? LastPossibleSessionEnd;
        public DateTime? ServerTime;
        public string RegisteredEmail;

        public bool PayerStatus;
        public bool PayerStatusVerified;
        public int PayerVerifiedCount;
        public bool IsPayerInEra1;
        public bool IsPayerInEra2;
        public bool IsHighRoller;
        public double FirstPurchasePrice;
        public int? FirstPurchaseLevel;
        public int? FirstPurchaseTenure;
        public int TotalTransactions;
        public double TotalSpend;
        public double SumPurchases;
        public int ChallengesCompleted;

        public int SpinCount;
        public int BetCount;
        public double SumBets;
        public bool HasSpunOnceThisSession;
        /// <summary>
        /// Only the two credit trackers set this to false; the other Track methods leave it
        /// unchanged.
        /// </summary>
        public bool SessionDataFlushed;

        public Dictionary<string, DateTime> AdReliefTimes = new Dictionary<string, DateTime>();
        public Dictionary<string, double> CreditInflow = new Dictionary<string, double>();
        public Dictionary<string, double> CreditOutflow = new Dictionary<string, double>();
        public Dictionary<string, FlowStatParams> CreditInflowStatParams = new Dictionary<string, FlowStatParams>();
        public Dictionary<string, FlowStatParams> CreditOutflowStatParams = new Dictionary<string, FlowStatParams>();
        /// <summary>
        /// Sums of multipliers, not counts: wins at 2x and 3x from one source give 5.
        /// </summary>
        public Dictionary<string, double> SumWinMultipliers = new Dictionary<string, double>();
        public Dictionary<string, double> VIPPointInflow = new Dictionary<string, double>();
        /// <summary>
        /// Keyed by resource name, then by source, holding the summed count; Get makes each inner
        /// dictionary on first use.
        /// </summary>
        public Dictionary<string, Dictionary<string, double>> GenericInflow = new Dictionary<string, Dictionary<string, double>>();
        public Dictionary<string, Dictionary<string, double>> GenericOutflow = new Dictionary<string, Dictionary<string, double>>();

        public void TrackInflow(string source, double count, bool isFeatured)
        {
            Add(CreditInflow, source, count);
            // Only the latest flag per source is kept, so a source tracked both as featured and as
            // not featured ends with the last value.
            CreditInflowStatParams[source] = new FlowStatParams { IsFeaturedMachine = isFeatured };
            SessionDataFlushed = false;
        }

        public void TrackOutflow(string source, double count, bool isFeatured)
        {
            Add(CreditOutflow, source, count);
            CreditOutflowStatParams[source] = new FlowStatParams { IsFeaturedMachine = isFeatured };
            SessionDataFlushed = false;
        }

        public void TrackWinMultiplier(string source, double multiplier)
        {
            Add(SumWinMultipliers, source, multiplier);
        }

        public void TrackVIPPointInflow(string source, double points)
        {
            Add(VIPPointInflow, source, points);
        }

        public void TrackGenericInflow(string resourceName, string source, double count)
        {
            Add(Get(GenericInflow, resourceName), source, count);
        }

        public void TrackGenericOutflow(string resourceName, string source, double count)
        {
            Add(Get(GenericOutflow, resourceName), source, count);
        }

        private static Dictionary<string, double> Get(Dictionary<string, Dictionary<string, double>> flows, string resourceName)
        {
            Dictionary<string, double> bySource;
            if (!flows.TryGetValue(resourceName, out bySource))
            {
                bySource = new Dictionary<string, double>();
                flows[resourceName] = bySource;
            }
            return bySource;
        }

        private static void Add(Dictionary<string, double> sums, string key, double count)
        {
            double sum;
            // A missing key leaves sum at 0, so the first call stores count itself; a negative
            // count lowers the sum.
            sums.TryGetValue(key, out sum);
            sums[key] = sum + count;
        }
    }

    public class FlowStatParams
    {
        public bool IsFeaturedMachine;
    }
}

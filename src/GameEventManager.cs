/*
 * Keeps one shared registry of game events and answers per-machine questions about RTP,
 * bonus-feature, ante-bet and banner modifiers. Promotion events are stored apart from plain
 * events, and their release modifiers fill a map from machine name to event key. The RTP,
 * bonus-feature and ante-bet lookups first scan the active promotion events from the queue manager
 * through a cache timed by a stamp on the user record, then turn to plain events whose conditions
 * currently hold. An update job can refill that cache and activate the results when it finishes.
 * Eligibility, remaining-time text and the next upcoming event all come from each event's
 * condition list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameEventManager
{
	#region cached properties
	private List<PromotionEvent> CachedActivePromotionEvents = null;
	private double CachedTimeActivePromotionEvents = 0;
	/// <summary>
	/// The age is measured from the "ActivePromotionCached" date on the user record, not from a
	/// field of this class.
	/// </summary>
	private const double ACTIVE_EVENT_CACHE_TTL = 60.0; // seconds
	private UpdateEvents EventUpdateJob = null;
	#endregion cached properties

	#region static properties
	#endregion static properties

	#region properties
	protected static GameEventManager instance = null;
	
	/* Singleton Manager */
	public static GameEventManager Instance {
		// Created on first access; after that every caller shares this one object and its lists.
		get { return instance ?? (instance = new GameEventManager ()); }
	}

	public Dictionary<string, UnityEngine.Texture2D> GameEventImages = new Dictionary<string, UnityEngine.Texture2D>();
	public List<GameEvent> Events { get; private set; }
	public List<PromotionEvent> PromotionEvents { get; private set; }
	/// <summary>
	/// Maps a machine name to the key of the promotion event that releases it; AddEvent fills it.
	/// </summary>
	public Dictionary<string, string> MachineUnlockToEventDict = new Dictionary<string, string>();
	
	public PromotionEventQueueManager PromotionQueueManager { get; set; }
	#endregion properties
	
	public GameEventManager () {
		Events = new List<GameEvent>();
		PromotionEvents = new List<PromotionEvent>();
		PromotionQueueManager = new PromotionEventQueueManager();
		EventUpdateJob = new UpdateEvents(this);
	}
	
	/// <summary>
	/// Clears only the plain events; promotion events and the machine map are kept.
	/// </summary>
	public void ResetEvents() {
		Events = new List<GameEvent>();
	}

	public void AddQueue(PromotionEventQueue queue) {
		PromotionQueueManager.Queues.Add(queue);
	}
	
	public void AddEvent(GameEvent e) {
		// Promotion events never enter Events, so lookups that scan only Events never see them.
		if (e is PromotionEvent) {
			PromotionEvents.Add (e as PromotionEvent);
			if ((e as PromotionEvent).Modifiers != null && (e as PromotionEvent).Modifiers.Count > 0) {
				foreach (Modifier m in (e as PromotionEvent).Modifiers) {
					if (m is FeatureAndReleaseMachine) {
						foreach (string s in (m as FeatureAndReleaseMachine).Machines) {
							// A machine named by several events ends up mapped to the last one
							// added.
							MachineUnlockToEventDict[s] = e.Key;
						}
					} else if (m is ReleaseMachine) {
						foreach (string s in (m as ReleaseMachine).Machines) {
							MachineUnlockToEventDict[s] = e.Key;
						}
					}
				}
			}

		}
		else
			Events.Add(e);
	}
	
	public GameEvent GetEvent(string key) {
		// Promotion events are searched first, so a key present in both lists resolves to the
		// promotion event.
		GameEvent result = PromotionEvents.FirstOrDefault(p => p.Key == key);
		if (result == null)
			result = Events.FirstOrDefault(p => p.Key == key);
		return result;
	}

	/// <summary>
	/// Sums ModifierPercent over every matching RTP knob on active promotion events. The plain
	/// eligible events are summed only if that total is exactly zero. For example, active knobs of
	/// 5 and 3 for this machine give 8, and the eligible events are skipped.
	/// </summary>
	public float GetActiveModifierForMachine(string machine) {
		List<PromotionEvent> activeEvents = ActivePromotionEvents();
		float result = 0.0f;
		bool first = true;
		foreach (PromotionEvent e in activeEvents) {
			foreach (Modifier m in e.Modifiers) {
				if (m is RTPKnobModifier) {
					RTPKnobModifier rtp = m as RTPKnobModifier;
					if (rtp.AllMachines || rtp.Machines.Contains (machine)) {
						result += rtp.ModifierPercent;
					}
				}

				// The flag clears on the first modifier visited across all active events, so the
				// parent promotion's modifiers are added once, for the first event that has any
				// modifiers.
				if (first) {
					first = false;
					foreach (Modifier m2 in e.Promotion.Modifiers) {
						if (m2 is RTPKnobModifier) {
							RTPKnobModifier rtp = m2 as RTPKnobModifier;
							if (rtp.AllMachines || rtp.Machines.Contains (machine)) {
								result += rtp.ModifierPercent;
							}
						}
					}
				}
			}
		}


		if (result == 0.0f) {
			foreach (GameEvent e in GetEligibleEvents()) {
				foreach (Modifier m in e.Modifiers) {
					if (m is RTPKnobModifier) {
						RTPKnobModifier rtp = m as RTPKnobModifier;
						if (rtp.AllMachines || rtp.Machines.Contains (machine)) {
							result += rtp.ModifierPercent;
						}
					}
				}
			}
		}
		
		return result;
	}

	/// <summary>
	/// Uses the same search order as the RTP sum but returns the first match. A match must cover
	/// the machine and also pass IsSubMachineValid for the primary or secondary flag.
	/// </summary>
	public BaseBonusFeatureModifier GetActiveBonusMachineEvent(string machine, bool isPrimaryMachine) {
		List<PromotionEvent> activeEvents = ActivePromotionEvents();
		bool isFirst = true;
		foreach (PromotionEvent e in activeEvents) {
			foreach (Modifier m in e.Modifiers) {
				if (m is BaseBonusFeatureModifier) {
					BaseBonusFeatureModifier cbr = m as BaseBonusFeatureModifier;
					if (cbr.AllMachines || cbr.Machines.Contains(machine)) {
						if (cbr.IsSubMachineValid(isPrimaryMachine)) {
							return cbr;
						}
					}
				}

				if (isFirst) {
					isFirst = false;
					foreach (Modifier m2 in e.Promotion.Modifiers) {
						if (m2 is BaseBonusFeatureModifier) {
							BaseBonusFeatureModifier cbr = m2 as BaseBonusFeatureModifier;
							if (cbr.AllMachines || cbr.Machines.Contains(machine)) {
								if (cbr.IsSubMachineValid(isPrimaryMachine)) {
									return cbr;
								}
							}
						}
					}
				}
			}
		}
		
		// Unlike the RTP sum, the eligible plain events are always searched when no active
		// promotion modifier matched.
		foreach (GameEvent e in GetEligibleEvents()) {
			foreach (Modifier m in e.Modifiers) {
				if (m is BaseBonusFeatureModifier) {
					BaseBonusFeatureModifier cbr = m as BaseBonusFeatureModifier;
					if (cbr.AllMachines || cbr.Machines.Contains(machine)) {
						if (cbr.IsSubMachineValid(isPrimaryMachine)) {
							return cbr;
						}
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Scans plain events in order whether or not they are eligible, and matches only explicit
	/// machine lists, not AllMachines.
	/// </summary>
	public FeatureAndReleaseMachine GetFeatureMachineModifier(string machine) {
		foreach (GameEvent e in Events) {
			foreach (Modifier m in e.Modifiers) {
				if (m is FeatureAndReleaseMachine) {
					FeatureAndReleaseMachine fm = m as FeatureAndReleaseMachine;
					if (fm.Machines.Contains(machine)) {
						return fm;
					}
				}
			}
		}
		return null;
	}

	public T GetFirstActiveGenericFeatureModifier<T>() where T : BaseBonusFeatureModifier
	{
		var modifiers = Modifier.GetAllActive<T>();
		// Gives null both when GetAllActive returns null and when it returns an empty set.
		return modifiers != null ? modifiers.FirstOrDefault() : null;
	}

	private string GetFirstActiveGenericFeatureModifierBanner<T>(string machine) where T : BaseBonusFeatureModifier
	{
		// Only the first active modifier is checked: if it does not list this machine, no other
		// active modifier is tried.
		var modifier = GetFirstActiveGenericFeatureModifier<T>();
		if (modifier != null && modifier.Machines.Contains(machine))
		{
			string banner = modifier.Banner;
			if (!string.IsNullOrEmpty(banner))
			{
				return banner;
			}
		}

		return null;
	}

	/// <summary>
	/// Finds the first plain event holding a T that lists the machine, then returns that event's
	/// first T of that type, which is the matching one only if it comes first.
	/// </summary>
	public T GetFirstGenericFeatureModifierByMachine<T>(string machine) where T : BaseBonusFeatureModifier
	{
		var evnt = 
			Events
			.Where(s => s.Modifiers.Any(b => b is T && ((T)b).Machines.Contains(machine))).FirstOrDefault();

		return evnt != null ? evnt.Modifiers.OfType<T>().FirstOrDefault() : null;
	}

	public JackpotMachine GetFirstActiveJackpotFeatureModifier()
	{
		var modifiers = Modifier.GetAllActive<JackpotMachine>();
		return modifiers != null ? modifiers.FirstOrDefault() : null;
	}

	private string GetFirstActiveJackpotFeatureModifierBanner(string machine)
	{
		var modifier = GetFirstActiveJackpotFeatureModifier();
		if (modifier != null && modifier.Machines.Contains(machine))
		{
			string banner = modifier.Banner;
			if (!string.IsNullOrEmpty(banner))
			{
				return banner;
			}
		}

		return null;
	}

	public JackpotMachine GetFirstJackpotFeatureModifierByMachine(string machine)
	{
		var evnt =
			Events
			.Where(s => s.Modifiers.Any(b => b is JackpotMachine && ((JackpotMachine)b).Machines.Contains(machine))).FirstOrDefault();

		return evnt != null ? evnt.Modifiers.OfType<JackpotMachine>().FirstOrDefault() : null;
	}

	/// <summary>
	/// Priority order: jackpot banner, then watermark, then match-X; the first non-empty banner for
	/// this machine wins.
	/// </summary>
	public string GetBannerNameForAllModifierTypes(string machine)
	{
		string banner = GetFirstActiveJackpotFeatureModifierBanner(machine);
		if (banner != null)
		{
			return banner;
		}
			
		banner = GetFirstActiveGenericFeatureModifierBanner<WatermarkBonusFeatureModifier>(machine);
		if (banner != null)
		{
			return banner;
		}
	
		banner = GetFirstActiveGenericFeatureModifierBanner<MatchXBonusFeatureModifier>(machine);
		if (banner != null)
		{
			return banner;
		}
	
		return null;
	}	
	/// <summary>
	/// Same order as the bonus lookup: modifiers of the active promotions, then the parent
	/// promotion's modifiers once, then eligible plain events.
	/// </summary>
	public AnteBetModifier GetAnteBetModifier(string machine) {
		List<PromotionEvent> activeEvents = ActivePromotionEvents();
		bool isFirst = true;
		foreach (PromotionEvent e in activeEvents) {
			foreach (Modifier m in e.Modifiers) {
				if (m is AnteBetModifier) {
					AnteBetModifier ante = m as AnteBetModifier;
					if (ante.AllMachines || ante.Machines.Contains(machine)) {
						return ante;
					}
				}

				if (isFirst) {
					isFirst = false;
					foreach (Modifier m2 in e.Promotion.Modifiers) {
						if (m2 is AnteBetModifier) {
							AnteBetModifier ante = m2 as AnteBetModifier;
							if (ante.AllMachines || ante.Machines.Contains(machine)) {
								return ante;
							}
						}
					}
				}
			}
		}
		
		foreach (GameEvent e in GetEligibleEvents()) {
			foreach (Modifier m in e.Modifiers) {
				if (m is AnteBetModifier) {
					AnteBetModifier ante = m as AnteBetModifier;
					if (ante.AllMachines || ante.Machines.Contains(machine)) {
						return ante;
					}
				}
			}
		}
		
		return null;
	}

	/// <summary>
	/// A machine with no ante-bet modifier gets a fraction of 0.0.
	/// </summary>
	public double GetAnteFraction(string machine) {
		AnteBetModifier mod = GetAnteBetModifier(machine);
		if (mod == null)
			return 0.0;
		return mod.AnteFraction;
	}

	
	public PromotionEvent GetPromotionEventUsingTopBar() {
		// A positive "DisableFeatureEvents" experiment value turns off all feature events.
		if (UserManager.Instance.GetExperiment("DisableFeatureEvents") > 0) {
			return null;
		}
		return (from s in PromotionQueueManager.ActiveEvents where s.UsesTopBar select s).FirstOrDefault();
	}
	
	// calculate events
	public List<PromotionEvent> ActivePromotionEvents(bool useCachedCopy = true) {
		if (UserManager.Instance.GetExperiment("DisableFeatureEvents") > 0) {
			// While disabled, the queue manager is asked to expire its events and callers get an
			// empty list.
			PromotionQueueManager.ExpireEvents();
			return new List<PromotionEvent>();
		}
		
		DateTime start_time = DateTime.Now;
		// Without a user there is nowhere to keep the cache stamp, so an empty list is returned
		// and the cache is left alone.
		if (UserManager.Instance.User == null)
			return new List<PromotionEvent>();
		DateTime? lastTime = UserManager.Instance.User.GetDate("ActivePromotionCached");
		// A fresh query is forced by a missing stamp, by a caller passing false, or by an empty
		// cache. This path does not call Activate on the results.
		if (lastTime == null || !useCachedCopy || CachedActivePromotionEvents == null) {
			UserManager.Instance.User.SetDate("ActivePromotionCached", DateTime.Now);
			List<PromotionEvent> result = UncachedActivePromotionEvents();
			CachedActivePromotionEvents = result;
			DateTime end_time =  DateTime.Now;
			TimeSpan diff_time = end_time - start_time;
			return result;
		} else {
			DateTime queryTime = lastTime.Value;
			// With stamp T, a call at T+45s returns the cached list, and a call at T+65s takes the
			// refresh path below.
			if (lastTime.Value.AddSeconds(ACTIVE_EVENT_CACHE_TTL) > DateTime.Now) {
				return CachedActivePromotionEvents;
			} else {
				DateTime end_time =  DateTime.Now;
				TimeSpan diff_time = end_time - start_time;

				UserManager.Instance.User.SetDate("ActivePromotionCached", DateTime.Now);
				List<PromotionEvent> result = UncachedActivePromotionEvents();
				// On a timed refresh, every returned event is activated before it is cached.
				result.ForEach(s=>s.Activate());
				CachedActivePromotionEvents = result;
				return result;
			}
		}
	}
	
	/// <summary>
	/// A new run starts only after the previous one has completed, so at most one refresh is in
	/// progress.
	/// </summary>
	private void UpdateActiveEvents() {
		if (EventUpdateJob.IsDone) {
			EventUpdateJob.Start();
		}
	}

	/// <summary>
	/// An update job that runs the active-event query and, when finished, stores the result in the
	/// manager's cache, activates each event and restamps the user.
	/// </summary>
	public class UpdateEvents : ThreadedJob {
		GameEventManager Instance = null;
		List<PromotionEvent> LastActivated = null;
		DateTime LastStart;

		public UpdateEvents(GameEventManager instance) {
			Instance = instance;
			// Starts marked as done so that the first UpdateActiveEvents call can launch it.
			IsDone = true;
		}
		
		protected override void ThreadFunction () {
			IsDone = false;
			LastStart = DateTime.Now;
			LastActivated = Instance.UncachedActivePromotionEvents();
		}
		
		protected override void OnFinished() {
			DateTime now =  DateTime.Now;
			TimeSpan diff_time = now - LastStart;
			Instance.CachedActivePromotionEvents = LastActivated;
			LastActivated.ForEach(s=>s.Activate());
			UserManager.Instance.User.SetDate("ActivePromotionCached", DateTime.Now);
			IsDone = true;
		}
	}
	
	private List<PromotionEvent> UncachedActivePromotionEvents() {
		// The queue manager alone decides which promotions are active; no extra filtering is done
		// here.
		var result = PromotionQueueManager.ActiveEvents;

		return result;
	}
	
	public List<PromotionEvent> NextScheduledPromotionEvents {
		get {
			if (UserManager.Instance.GetExperiment("DisableFeatureEvents") > 0) {
				return new List<PromotionEvent>();
			}
			var res = PromotionQueueManager.NextScheduledEvents;
			// Reading this property also calls Schedule on every returned event.
			res.ForEach(s=>s.Schedule());
			return res;
		}
	}	
	/// <summary>
	/// Returns the first plain event, in insertion order, that WillBeEligible accepts, or null if
	/// none does.
	/// </summary>
	public GameEvent NextEvent {
		get {
			foreach (GameEvent e in Events) {
				if (WillBeEligible(e)) {
					return e;
				}
			}
			return null;
		}
	}
	
	public List<GameEvent> GetEligibleEvents() {
		List<GameEvent> eligible = new List<GameEvent>();
		foreach (GameEvent e in Events) {
			if (IsEligible(e)) {
				eligible.Add(e);
			}
		}
		return eligible;
	}
	
	/// <summary>
	/// Gives "N/A" when the event is ineligible and an empty string when no time is left or it has
	/// no date range. Past two days it shows whole days, so 3.5 days gives "3 Days Remaining".
	/// Above one hour it shows hours, so 30h 5m 9s gives "30:05:09 Remaining". Otherwise it shows
	/// minutes, so exactly one hour gives "60:00 Remaining".
	/// </summary>
	public string FormatRemainingTime(GameEvent ev) {
		if (!IsEligible(ev)) {
			return "N/A";
		}
		
		TimeSpan timeRemaining = CalculateTimeRemaining(ev);
		if (timeRemaining.TotalSeconds <= 0) {
			return string.Empty;
		}
		if (timeRemaining.TotalDays > 2) {
			double days = Math.Floor(timeRemaining.TotalDays);
			string label = (days == 1) ? "Day" : "Days";
			return string.Format("{0} {1} Remaining", days, label);
		}
		
		if (timeRemaining.TotalHours > 1) {
			return string.Format("{0}:{1:00}:{2:00} Remaining", (int)Math.Floor(timeRemaining.TotalHours), timeRemaining.Minutes, timeRemaining.Seconds);
		}
		
		return string.Format("{0:00}:{1:00} Remaining", (int)Math.Floor(timeRemaining.TotalMinutes), timeRemaining.Seconds);
	}
	
	public TimeSpan CalculateTimeRemaining(GameEvent ev) {
		if (!IsEligible(ev)) {
			return TimeSpan.Zero;	
		}
		// Only the first date-range condition sets the end; an eligible event without one has zero
		// time remaining.
		DateRangeCondition dateRange = ev.Conditions.OfType<DateRangeCondition>().FirstOrDefault();
		if (dateRange == null) {
			return TimeSpan.Zero;
		}
		return dateRange.EndDate - DateTime.Now;
	}

	public bool IsEligible(GameEvent ev) {
		if (!Condition.AreConditionsValid(ev.Conditions)) {
			return false;
		}

		return true;
	}
	
	/// <summary>
	/// Upcoming means that every non-date condition holds now, every date range starts later than
	/// now, and every day-of-week condition is currently not met. For example, an event whose range
	/// started yesterday fails at once.
	/// </summary>
	public bool WillBeEligible(GameEvent ev) {
		foreach (Condition c in ev.Conditions) {
			if (!(c is DateRangeCondition || c is DayOfTheWeekCondition)) {
				if (!c.IsValid()) {
					return false;
				}
			} else if (c is DateRangeCondition) {
				DateRangeCondition drc = c as DateRangeCondition;
				if (drc.StartDate <= DateTime.Now) {
					return false;
				}
			} else if (c is DayOfTheWeekCondition) {
				DayOfTheWeekCondition dotw = c as DayOfTheWeekCondition;
				if (dotw.IsValid())
					return false;
			}
		}
		return true;
	}

}

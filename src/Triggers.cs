/*
 * Turns config entries into trigger objects, choosing the subclass from each entry's "Type" value,
 * which also becomes the trigger's Type. Callers later check a trigger by passing a matching
 * TriggerParams subclass to IsValid: LowCredits and VIPLevelUp compare their configured value
 * against it, and every other trigger accepts anything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Trigger
{
	public Trigger(string type)
	{
		this.Type = type;
	}

	/// <summary>
	/// Returns one entry per config item, in order; items that fail to parse become null entries
	/// rather than being dropped, so callers must skip nulls.
	/// </summary>
	public static List<Trigger> ParseTriggers(List<object> config)
	{
		var result = new List<Trigger>();
		foreach (var item in config)
		{
			result.Add(ParseTrigger(item));
		}

		return result;
	}

	public static Trigger ParseTrigger(object configEntry)
	{
		// Entries that are not string-keyed dictionaries give null.
		var configDictionary = configEntry as Dictionary<string, object>;
		if (configDictionary == null)
		{
			return null;
		}

		// A missing "Type" key throws KeyNotFoundException; a non-string value becomes null and
		// falls to default.
		switch (configDictionary["Type"] as string)
		{
			case LobbyLoadedTrigger.ConfigKey:
				return new LobbyLoadedTrigger();

			case LowCreditsTrigger.ConfigKey:
				// Accepts a number or a numeric string, e.g. "500" gives 500.0; a missing key
				// throws.
				var creditThreshold = Convert.ToDouble(configDictionary["CreditThreshold"]);
				return new LowCreditsTrigger(creditThreshold);

			case BuyPageAbandonedTrigger.ConfigKey:
				return new BuyPageAbandonedTrigger();

			case BuyPageSuccessTrigger.ConfigKey:
				return new BuyPageSuccessTrigger();

			case BuyPageCancelTrigger.ConfigKey:
				return new BuyPageCancelTrigger();
            case SpecialDealTrigger.ConfigKey:
                return new SpecialDealTrigger();

			case VIPFirstTimeTrigger.ConfigKey:
				return new VIPFirstTimeTrigger();

			case VIPLevelUpTrigger.ConfigKey:
				// Convert.ToInt32 rounds a double to even, so 2.5 gives tier 2; a missing key
				// throws.
				return new VIPLevelUpTrigger(Convert.ToInt32(configDictionary["TargetVIPTier"]));

            case HourlyBonusReadyTrigger.ConfigKey:
                return new HourlyBonusReadyTrigger();

			case HourlyBonusFirstReminderTrigger.ConfigKey:
				return new HourlyBonusFirstReminderTrigger();

			case HourlyBonusSecondReminderTrigger.ConfigKey:
				return new HourlyBonusSecondReminderTrigger();

			case DailyBonusTrigger.ConfigKey:
				return new DailyBonusTrigger();


			// Unknown types are logged and give null, like non-dictionary entries.
			default:
				Debug.LogError("Trigger type not recognized: " + configDictionary["Type"]);
				return null;
		}
	}

	/// <summary>
	/// Set from each subclass's ConfigKey through the base constructor.
	/// </summary>
	public string Type { get; protected set; }

	/// <summary>
	/// Accepts every params object, including null; only the threshold and tier triggers override
	/// it.
	/// </summary>
	public virtual bool IsValid(TriggerParams triggerParams)
	{
		return true;
	}
}

/// <summary>
/// Empty base for per-trigger data passed to IsValid; the overrides cast it to their own subclass.
/// </summary>
public class TriggerParams
{
	public TriggerParams()
	{
	}
}



public class SpecialDealTrigger : Trigger
{
	public const string ConfigKey = "SpecialDeal";

	public SpecialDealTrigger()
		: base(ConfigKey)
	{
	}
}

public class LobbyLoadedTrigger : Trigger
{
	public const string ConfigKey = "LobbyLoaded";

	public LobbyLoadedTrigger()
		: base(ConfigKey)
	{
	}
}

public class LowCreditsTrigger : Trigger
{
	public const string ConfigKey = "LowCredits";

	public LowCreditsTrigger(double creditThreshold)
		: base(ConfigKey)
	{
		CreditThreshold = creditThreshold;
	}

	public double CreditThreshold
	{
		get;
		private set;
	}

	public override bool IsValid(TriggerParams triggerParams)
	{
		// A wrong params type, or null, is logged and counts as not valid rather than throwing.
		var lowCreditsParams = triggerParams as LowCreditsTriggerParams;
		if (lowCreditsParams == null)
		{
			Debug.LogError("Expected LowCreditsTriggerParams but received a different type.");
			return false;
		}

		// At or below counts: with threshold 100, a balance of 100 is valid and 100.01 is not.
		return lowCreditsParams.CurrentCredits <= CreditThreshold;
	}
}

public class LowCreditsTriggerParams : TriggerParams
{
	public LowCreditsTriggerParams(double currentCredits)
	{
		CurrentCredits = currentCredits;
	}

	public double CurrentCredits
	{
		get;
		private set;
	}
}

public class BuyPageAbandonedTrigger : Trigger
{
	public const string ConfigKey = "BuyPageAbandoned";

	public BuyPageAbandonedTrigger()
		: base(ConfigKey)
	{
	}
}

public class BuyPageSuccessTrigger : Trigger
{
	public const string ConfigKey = "BuyPageSuccess";

	public BuyPageSuccessTrigger()
		: base(ConfigKey)
	{
	}
}

public class BuyPageCancelTrigger : Trigger
{
	public const string ConfigKey = "BuyPageCancel";

	public BuyPageCancelTrigger()
		: base(ConfigKey)
	{
	}
}

public class VIPFirstTimeTrigger : Trigger
{
	public const string ConfigKey = "VIPFirstTime";

	public VIPFirstTimeTrigger()
		: base(ConfigKey)
	{
	}
}

public class VIPLevelUpTrigger : Trigger
{
	public const string ConfigKey = "VIPLevelUp";

	public VIPLevelUpTrigger(int vipTier)
		: base(ConfigKey)
	{
		TargetVIPTier = vipTier;
	}

	public int TargetVIPTier
	{
		get;
		private set;
	}

	public override bool IsValid(TriggerParams triggerParams)
	{
		var vipLevelUpTriggerParams = triggerParams as VIPLevelUpTriggerParams;
		if (vipLevelUpTriggerParams == null)
		{
			Debug.LogError("Expected VIPLevelUpTriggerParams but received a different type.");
			return false;
		}

		// Only an exact tier match fires: target 3 accepts new tier 3 but not 4, so jumping past a
		// tier never fires it.
		return vipLevelUpTriggerParams.NewVIPTier == TargetVIPTier;
	}
}

public class VIPLevelUpTriggerParams : TriggerParams
{
	public VIPLevelUpTriggerParams(int newVipTier)
	{
		NewVIPTier = newVipTier;
	}

	public int NewVIPTier
	{
		get;
		private set;
	}
}

public class DailyBonusTrigger : Trigger
{
	public const string ConfigKey = "DailyBonus";

	public DailyBonusTrigger()
		: base(ConfigKey)
	{
	}
}

public class HourlyBonusReadyTrigger : Trigger
{
    public const string ConfigKey = "HourlyBonusReady";

    public HourlyBonusReadyTrigger()
        : base(ConfigKey)
    {
    }
}

public class HourlyBonusFirstReminderTrigger : Trigger
{
	public const string ConfigKey = "HourlyBonusFirstReminder";

	public HourlyBonusFirstReminderTrigger()
		: base(ConfigKey)
	{
	}
}

/// <summary>
/// Like the other key-only triggers, it keeps the default IsValid and so passes whenever checked.
/// </summary>
public class HourlyBonusSecondReminderTrigger : Trigger
{
	public const string ConfigKey = "HourlyBonusSecondReminder";

	public HourlyBonusSecondReminderTrigger()
		: base(ConfigKey)
	{
	}
}

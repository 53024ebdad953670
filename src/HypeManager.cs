/*
 * Picks at most one random "hype" effect for a spin result and builds an instance of the effect
 * class for that type. Each CreateHypeForSpinResults overload first checks CanHype. RollForHype
 * then draws one weighted type from the spin's HypeHint.ChanceMap, and the type is looked up in a
 * type map and instantiated by reflection. The ISlotMachine overload uses HypeMap and throws when
 * the rolled type is missing, while the SimpleMachineView overload uses SimpleHypeMap and returns
 * null instead. Both share one static random generator.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;

public class HypeManager {
	/// <summary>
	/// Each value must be a HypeEffect subclass with a parameterless constructor, since
	/// CreateHypeInstance builds it with Activator.CreateInstance.
	/// </summary>
	private static Dictionary<HypeType, Type> HypeMap = new Dictionary<HypeType, Type>() {
		{HypeType.RespinSingle,	typeof(RespinSingleHype)},
		{HypeType.RespinAll, typeof(RespinAllHype)},
		{HypeType.SuperSpin, typeof(SuperSpinHype)},
		{HypeType.SlowReel, typeof(SlowTeaseHype)}
	};

    /// <summary>
    /// Each value must be a SimpleHypeEffect subclass with a parameterless constructor; a rolled
    /// type not listed here yields no effect rather than an error.
    /// </summary>
    private static Dictionary<HypeType, Type> SimpleHypeMap = new Dictionary<HypeType, Type>() {
        {HypeType.SlowReel, typeof(SimpleSlowTeaseHype)},
        {HypeType.SuperSpin, typeof(SimpleSuperSpin)},
        {HypeType.SuperAnticip, typeof(SimpleSuperAnticipation)}
     };

	private static System.Random Rand = new System.Random();

	public HypeManager() {
	}

	public HypeEffect CreateHypeForSpinResults(SpinResult spinResult, ISlotMachine slotMachine) {
		if (!CanHype(spinResult))
			return null;

		HypeType? hype = RollForHype(spinResult);
		if (hype != null)
			return CreateHypeInstance(hype.Value, slotMachine, spinResult.Winnings.Count > 0, spinResult);

		return null;
	}

    public SimpleHypeEffect CreateHypeForSpinResults(SpinResult spinResult, SimpleMachineView machineView)
    {
        if (!CanHype(spinResult))
            return null;

        HypeType? hype = RollForHype(spinResult);
        if (hype != null)
        {
            if (SimpleHypeMap.ContainsKey(hype.Value))
            {
                var inst = (SimpleHypeEffect)Activator.CreateInstance(SimpleHypeMap[hype.Value]);
                inst.View = machineView;
                inst.Type = hype.Value;
                inst.Result = spinResult;
                return inst;
            }
        }

        return null;
    }

	bool CanHype(SpinResult spinResult) {
		HypeHint hypeHint = spinResult.HypeHint;
		if (hypeHint == null || hypeHint.ChanceMap == null)
			return false;
		
		// An experiment value of 0 turns hype off for this user even when the spin carries a hint.
		if (UserManager.Instance.GetExperiment("Hype") == 0)
			return false;

		else
			return true;
	}

	/// <summary>
	/// The chances form cumulative bands in AllTypes order. With two mapped types of chance 0.1 and
	/// 0.2, a draw of 0.05 picks the first, 0.25 picks the second and 0.35 picks neither. Chances
	/// summing below 1 therefore leave room for no hype, and types missing from the map are
	/// skipped.
	/// </summary>
	HypeType? RollForHype(SpinResult spinResult) {
		HypeHint hypeHint = spinResult.HypeHint;
		double rand = Rand.NextDouble();
		double total = 0.0;
		foreach (HypeType hypeType in HypeTypeHelper.AllTypes()) {
			if (hypeHint.ChanceMap.ContainsKey(hypeType)) {
				double chanceForType = hypeHint.ChanceMap[hypeType];
				if (rand < chanceForType+total)
					return hypeType;
				else
					total += chanceForType;
			}
		}
		
		return null;
	}

	HypeEffect CreateHypeInstance(HypeType hypeType, ISlotMachine slotMachine, bool isHit, SpinResult spinResult) {
		if (!HypeMap.ContainsKey(hypeType))
			throw new Exception("Could not find hype type "+hypeType.ToString()+" inside HypeManager's HypeMap. This makes sure the hype behavior is defined");
		HypeEffect effect = (HypeEffect)Activator.CreateInstance(HypeMap[hypeType]);
		effect.Type = hypeType;
		effect.Machine = slotMachine;
		effect.SlotConfig = slotMachine.Config;
		effect.IsHit = isHit;
		effect.Result = spinResult;
		return effect;
	}
}

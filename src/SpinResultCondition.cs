/*
 * Base for conditions judged against a single spin result and slot config. AreConditionsValid
 * gives each condition the spin data before asking IsValid, and stops at the first failure. An
 * empty list is valid. The parser builds conditions from config entries by their Type.
 */
using System;
using System.Collections.Generic;

public abstract class SpinResultCondition : Condition
{
    public Engine.SpinResult SpinResultObj;
    public Engine.SlotConfig SlotConfigtObj;


    public static bool AreConditionsValid(List<SpinResultCondition> conditions, Engine.SpinResult spinResult, Engine.SlotConfig slotConfig)
    {
        foreach (SpinResultCondition condition in conditions)
        {
            // The spin data must be set before IsValid runs, because subclasses read
            // SpinResultObj.
            condition.SetSpinData(spinResult, slotConfig);
            if (!condition.IsValid())
            {
                return false;
            }
        }

        return true;
    }

    public void SetSpinData(Engine.SpinResult spinResult, Engine.SlotConfig slotConfig)
    {
        this.SpinResultObj = spinResult;
        this.SlotConfigtObj = slotConfig;
    }

    public static List<SpinResultCondition> ParseSpinResultConditions(List<object> config)
    {
        List<SpinResultCondition> conditions = new List<SpinResultCondition>();

        foreach (object cond in config)
        {
            Dictionary<string, object> condition = cond as Dictionary<string, object>;

            // Only the "Symbol" type is recognised, and other types are silently dropped. Count
            // may be any value Convert.ToInt32 accepts.
            switch (condition["Type"] as string)
            {
                case "Symbol":
                    conditions.Add(new SymbolCondition(condition["Name"] as string, Convert.ToInt32(condition["Count"])));
                    break;
            }
        }

        return conditions;
    }
}

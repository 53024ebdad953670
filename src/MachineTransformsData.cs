/*
 * Holds per-machine position and scale adjustments keyed by screen aspect type, and applies them
 * to a machine's base layout values. ParseMachineTransforms appends one MachineTransformsData per
 * config entry; each entry names its machines and a set of MachineTransformValues keyed by aspect
 * name. GetMachineTransform classifies the current screen as 16x9, 4x3 or 19x9. It then takes the
 * first entry that lists the machine and has that type, falling back to an entry listing
 * "default". The position and scale getters start from the 16x9 or 4x3 values in
 * SimpleMachineRoot.ScaleOptions, then apply overrides, a promotion top-bar adjustment and
 * multipliers, in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MachineTransformsData
{
    /// <summary>
    /// Machines this entry applies to. The literal name default marks the fallback entry.
    /// </summary>
    public List<string> MachineNames;
    /// <summary>
    /// Keyed by each value's Name field and matched against the type strings GetMachineTransform
    /// produces: 16x9, 4x3 or 19x9.
    /// </summary>
    public Dictionary<string, MachineTransformValues> Transforms;
}

public class MachineTransformValues
{
    /// <summary>
    /// When true, the override values replace the base values on all three axes, including z.
    /// </summary>
    public bool UseOverrides;
    public double PositionXOverride;
    public double PositionYOverride;
    public double PositionZOverride;
    public double ScaleXOverride;
    public double ScaleYOverride;
    public double ScaleZOverride;
    
    /// <summary>
    /// When true, each axis is multiplied after the overrides and the top-bar adjustment. A
    /// multiplier left out of the config parses as 0 and zeroes that axis.
    /// </summary>
    public bool UseMultipliers;
    public double PositionXMultiplier;
    public double PositionYMultiplier;
    public double PositionZMultiplier;
    public double ScaleXMultiplier;
    public double ScaleYMultiplier;
    public double ScaleZMultiplier;
}

public class MachineTransformManager
{
    private static MachineTransformManager m_instance;

    private List<MachineTransformsData> m_machineTransforms;

    public MachineTransformManager()
	{
        m_machineTransforms = new List<MachineTransformsData>();
    }
    
    public static MachineTransformManager Instance
	{
        get
        {
            if (m_instance == null)
            {
                m_instance = new MachineTransformManager();
            }
            return m_instance;
		}
	}

    public void ParseMachineTransforms(List<object> machineTransformsList)
    {
        // Appends to earlier results, and each element must be a dictionary.
        foreach (Dictionary<string, object> obj in machineTransformsList)
        {
            MachineTransformsData data = new MachineTransformsData();
            data.MachineNames = new List<string>();

            // An entry missing either list is logged and skipped, and the rest of the list still
            // parses.
            if (!obj.ContainsKey("MachineNames") || !obj.ContainsKey("MachineTransformValues"))
            {
                Debug.Log("!!! Missing MachineNames and MachineTransformValues in config.txt");
                continue;
            }

            foreach (string machineName in obj["MachineNames"] as List<object>)
            {
                data.MachineNames.Add(machineName);
            }

            data.Transforms = new Dictionary<string, MachineTransformValues>();

            foreach (Dictionary<string, object> transformValue in obj["MachineTransformValues"] as List<object>)
            {
                // Name is required here. Two values with the same Name in one entry make
                // Dictionary.Add throw.
                string type = transformValue["Name"] as string;
                MachineTransformValues transformValues = new MachineTransformValues();
                // Every field left out of the config defaults to false or 0.
                transformValues.UseOverrides = transformValue.ContainsKey("UseOverrides") ? Convert.ToBoolean(transformValue["UseOverrides"]) : false;
                transformValues.PositionXOverride = transformValue.ContainsKey("PositionXOverride") ? Convert.ToDouble(transformValue["PositionXOverride"]) : 0;
                transformValues.PositionYOverride = transformValue.ContainsKey("PositionYOverride") ? Convert.ToDouble(transformValue["PositionYOverride"]) : 0;
                transformValues.PositionZOverride = transformValue.ContainsKey("PositionZOverride") ? Convert.ToDouble(transformValue["PositionZOverride"]) : 0;
                transformValues.ScaleXOverride = transformValue.ContainsKey("ScaleXOverride") ? Convert.ToDouble(transformValue["ScaleXOverride"]) : 0;
                transformValues.ScaleYOverride = transformValue.ContainsKey("ScaleYOverride") ? Convert.ToDouble(transformValue["ScaleYOverride"]) : 0;
                transformValues.ScaleZOverride = transformValue.ContainsKey("ScaleZOverride") ? Convert.ToDouble(transformValue["ScaleZOverride"]) : 0;
                transformValues.UseMultipliers = transformValue.ContainsKey("UseMultipliers") ? Convert.ToBoolean(transformValue["UseMultipliers"]) : false;
                transformValues.PositionXMultiplier = transformValue.ContainsKey("PositionXMultiplier") ? Convert.ToDouble(transformValue["PositionXMultiplier"]) : 0;
                transformValues.PositionYMultiplier = transformValue.ContainsKey("PositionYMultiplier") ? Convert.ToDouble(transformValue["PositionYMultiplier"]) : 0;
                transformValues.PositionZMultiplier = transformValue.ContainsKey("PositionZMultiplier") ? Convert.ToDouble(transformValue["PositionZMultiplier"]) : 0;
                transformValues.ScaleXMultiplier = transformValue.ContainsKey("ScaleXMultiplier") ? Convert.ToDouble(transformValue["ScaleXMultiplier"]) : 0;
                transformValues.ScaleYMultiplier = transformValue.ContainsKey("ScaleYMultiplier") ? Convert.ToDouble(transformValue["ScaleYMultiplier"]) : 0;
                transformValues.ScaleZMultiplier = transformValue.ContainsKey("ScaleZMultiplier") ? Convert.ToDouble(transformValue["ScaleZMultiplier"]) : 0;
                data.Transforms.Add(type, transformValues);
            }

            m_machineTransforms.Add(data);
        }
    }

    public MachineTransformValues GetMachineTransform(string machineName)
    {
        MachineTransformValues transforms = null;

        // Width over height. 1024x768 gives 1.33 and maps to 4x3. 1920x1080 gives 1.78 and
        // 2960x1440 gives 2.06, and both stay 16x9. 2436x1125 gives 2.165 and maps to 19x9. A
        // portrait screen falls below 1.4 and maps to 4x3.
        float aspectRatio = (float)Screen.width / (float)Screen.height;

        // If its 3:2, use 16x9 for now
        string type = "16x9";

        if (aspectRatio < 1.4f) // Should be 4x3
        {
            type = "4x3";
        }

        if (aspectRatio > 2.1f && aspectRatio < 2.17f) // Should be 19.5x9 but floating points don't want to be floating
        {
            type = "19x9";
        }

        // Get the MachineTransformsData with the machine name
        MachineTransformsData data = m_machineTransforms.Where(s => s.MachineNames.Contains(machineName) && s.Transforms.ContainsKey(type)).FirstOrDefault();
        if (data == null)
        {
            data = m_machineTransforms.Where(s => s.MachineNames.Contains("default") && s.Transforms.ContainsKey(type)).FirstOrDefault();
        }

        if (data != null)
        {
            // transforms stays null when neither the machine nor a default entry has this type.
            transforms = data.Transforms[type];
        }

        return transforms;
    }

    public Vector3 GetMachineTransformPosition(string machineName, SimpleMachineRoot.ScaleOptions scales)
    {
        MachineTransformValues values = GetMachineTransform(machineName);
        if (values != null)
        {
            // 19x9 screens keep the 16x9 offsets here; only ratios below 1.4 use the 4x3 offsets.
            float x = scales.SixteenByNineXOffsetNoTournaments;
            float y = scales.SixteenByNineYOffsetNoTournaments;
            float z = 0;

            float aspectRatio = (float)Screen.width / (float)Screen.height;
            if (aspectRatio < 1.4f) // Should be 4x3
            {
                x = scales.FourByThreeXOffsetNoTournaments;
                y = scales.FourByThreeYOffsetNoTournaments;
                z = 0;
            }

            if (values.UseOverrides)
            {
                x = (float)values.PositionXOverride;
                y = (float)values.PositionYOverride;
                z = (float)values.PositionZOverride;
            }
            // This runs after the overrides, so when GetPromotionEventUsingTopBar returns an
            // event, y becomes -0.5 even if it was overridden. A ratio of exactly 1.4 gets neither
            // the 4x3 base nor this adjustment.
            if (aspectRatio > 1.4f)
            {
                PromotionEvent promotionEvent = GameEventManager.Instance.GetPromotionEventUsingTopBar();
                if (promotionEvent != null)
                {
                    y = -0.5f;
                }
            }
            // Example: with multipliers on, a PositionYMultiplier of 2 and a top-bar promotion, y
            // = -0.5 * 2 = -1.
            if (values.UseMultipliers)
            {
                x *= (float)values.PositionXMultiplier;
                y *= (float)values.PositionYMultiplier;
                z *= (float)values.PositionZMultiplier;
            }

            return new Vector3(x, y, z);
        }

        // With no matching config, the result is the zero vector rather than the base offsets from
        // scales.
        return new Vector3();
    }

    public Vector3 GetMachineTransformScale(string machineName, SimpleMachineRoot.ScaleOptions scales)
    {
        MachineTransformValues values = GetMachineTransform(machineName);
        if (values != null)
        {
            float x = scales.SixteenByNineNoTournaments;
            float y = scales.SixteenByNineNoTournamentsY;
            // ScaleOptions supplies no z value, so z starts at 1 unless overridden.
            float z = 1;

            float aspectRatio = (float)Screen.width / (float)Screen.height;
            if (aspectRatio < 1.4f) // Should be 4x3
            {
                x = scales.FourByThreeNoTournaments;
                y = scales.FourByThreeNoTournamentsY;
                z = 1;
            }

            if (values.UseOverrides)
            {
                // An override entry without ScaleZOverride yields a z of 0 here.
                x = (float)values.ScaleXOverride;
                y = (float)values.ScaleYOverride;
                z = (float)values.ScaleZOverride;
            }
            if (aspectRatio > 1.4f)
            {
                PromotionEvent promotionEvent = GameEventManager.Instance.GetPromotionEventUsingTopBar();
                if (promotionEvent != null)
                {
                    // Example: a base scale of 1.0 becomes 0.95 on each axis while a top-bar
                    // promotion is active, and the multipliers then apply to the reduced value.
                    x -= .05f;
                    y -= .05f;
                    z -= .05f;
                }
            }

            if (values.UseMultipliers)
            {
                x *= (float)values.ScaleXMultiplier;
                y *= (float)values.ScaleYMultiplier;
                z *= (float)values.ScaleZMultiplier;
            }

            return new Vector3(x, y, z);
        }

        // With no matching config, this returns a scale of zero on every axis, not the base scales
        // from scales.
        return new Vector3();
    }
}

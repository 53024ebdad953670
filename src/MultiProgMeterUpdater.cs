using Engine;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary> Updates multi progressives for slots. </summary>
public class MultiProgMeterUpdater : MonoBehaviour
{ 
    public List<ProgMeterData> ProgMeters;               
    /// <summary>
    /// The placeholder value "NULL" marks an unset name, and Start throws on it.
    /// </summary>
    public String MachineName = "NULL";

    private Dictionary<int, bool> ProgActiveStatus;
    private bool CheckForMeterAwards;       
    private GameObject ActiveMeterAwardAsset;
     
    private void Start()
    {
        if (MachineName == "NULL")
        {
            throw new Exception("In MultiProgMeterUpdater for the current machine:Start() - MachineName is \" NULL\"");
        }

        this.ProgActiveStatus = new Dictionary<int, bool>();        
        ScalingProgressiveManager progManager = PersistedLogicManager.Instance.GetScalingProgManagerForMachine(this.MachineName);
        if (progManager != null)
        {            
            //initalize the status of all the progressive prefabs based on what we got
            //back from the server
            for (int i = 0; i < this.ProgMeters.Count; ++i)
            {
                // This seeds the previous-state map. FixedUpdate seeds any meter ID missing
                // here, including every meter when the manager was null at Start.
                bool isProgressiveActive = progManager.GetIsProgressiveActive(this.ProgMeters[i].ID);
                this.ProgActiveStatus.Add(this.ProgMeters[i].ID, isProgressiveActive);

                //activate or deactive scrim given the current active status
                if (this.ProgMeters[i].ScrimAsset != null)
                {
                    this.ProgMeters[i].ScrimAsset.SetActive(!isProgressiveActive);
                }

                // Award polling is enabled only if at least one meter has an award asset.
                this.CheckForMeterAwards |= (this.ProgMeters[i].MeterAwardAsset != null);
            }
        }

        this.ActiveMeterAwardAsset = null;
    }

    private void Update()
    {    }

    private void FixedUpdate()
    {
        ScalingProgressiveManager progManager = PersistedLogicManager.Instance.GetScalingProgManagerForMachine(this.MachineName);
        if (progManager != null)
        {
            for (int i = 0; i < this.ProgMeters.Count; ++i)
            {
                if (this.ProgMeters[i].TextAsset == null)
                {
                    throw new Exception("In MultiProgMeterUpdater for the current machine:FixedUpdate() - TextAsset is  null");
                }

                this.ProgMeters[i].TextAsset.text =
                    Util.CreditFormat(progManager.GetProgressiveValue(this.ProgMeters[i].ID), false, false, Util.DecimalFormat.NoDecimals, false);

                bool isProgressiveActive = progManager.GetIsProgressiveActive(this.ProgMeters[i].ID);
                Boolean wasProgressiveActive = false;
                // Reveal effects fire only on a state change, which needs the state from the
                // previous tick.
                if (!this.ProgActiveStatus.TryGetValue(this.ProgMeters[i].ID, out wasProgressiveActive))
                {
                    // First tick with a manager for this meter: take the current state without a reveal.
                    wasProgressiveActive = isProgressiveActive;
                    if (this.ProgMeters[i].ScrimAsset != null)
                    {
                        this.ProgMeters[i].ScrimAsset.SetActive(!isProgressiveActive);
                    }
                    this.CheckForMeterAwards |= (this.ProgMeters[i].MeterAwardAsset != null);
                }

                if (isProgressiveActive != wasProgressiveActive)
                {
                    //activate or deactive scrim given the current active status
                    if (this.ProgMeters[i].ScrimAsset != null)
                    {
                        this.ProgMeters[i].ScrimAsset.SetActive(!isProgressiveActive);
                    }

                    //activate or deactive reveal effect
                    if (this.ProgMeters[i].RevealAsset != null)
                    {
                        this.ProgMeters[i].RevealAsset.SetActive(isProgressiveActive);
                    }                    
                }

                this.ProgActiveStatus[this.ProgMeters[i].ID] = isProgressiveActive;
            }
            if (this.CheckForMeterAwards)
            {
                this.HandleWinMeterAwardDispaly(progManager);
            }
        }
    }
        
    //deals with displaying meter awards associated with a meter refil
    //and  the logic and timing required to ensure the award is only displayed
    //once per refil
    private void HandleWinMeterAwardDispaly(ScalingProgressiveManager progManager)
    {
        // An award is shown only while the manager is not updating and none is showing. It is
        // hidden once updating resumes, so each refill shows at most one award.
        if (!progManager.DoUpdate && this.ActiveMeterAwardAsset == null)
        {
            int progToCelebrate = progManager.GetProgToCelebrate();
            // The celebrate index is treated as a position in ProgMeters and not as a meter ID; -1
            // means there is nothing to show.
            if (progToCelebrate > -1 && progToCelebrate < this.ProgMeters.Count)
            {
                if (this.ProgMeters[progToCelebrate].MeterAwardAsset != null)
                {
                    this.ActiveMeterAwardAsset = this.ProgMeters[progToCelebrate].MeterAwardAsset;
                    this.ActiveMeterAwardAsset.SetActive(true);
                }
            }
        }
        else if (this.ActiveMeterAwardAsset != null && progManager.DoUpdate)
        {
            this.ActiveMeterAwardAsset.SetActive(false);
            this.ActiveMeterAwardAsset = null;
        }
    }    
}

/*
 * Offers a number of free spins at a given bet: Init stores both values, shows the spin count and
 * logs an open event, and the action button hands the stored values to FreePlayManager, logs a
 * close event and closes.
 */
using UnityEngine;
using System.Collections.Generic;

public class FreePlayDialog : DialogView {

    public tk2dUIItem ActionButton;
    public tk2dTextMesh SpinCountTextMesh;

    private double BetAmount;
    private int SpinCount;

    void Start() {
        if (ActionButton != null) {
            ActionButton.OnClick += ActionButton_OnClick;
        }
    }

    public void Init(int spinCount, double betAmount) {
        BetAmount = betAmount;
        SpinCount = spinCount;
        SpinCountTextMesh.text = spinCount.ToString();
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0) {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>() {
                {"domain", PivStatManager.Instance.GetGameLocation()},
                {"kingdom", "FreePlay"},
                {"phylum", "open"}
            });
        }
    }

    void ActionButton_OnClick() {
        // Uses the values from the latest Init; e.g. after Init(10, 2.5) this triggers 10 spins at
        // a bet of 2.5.
        FreePlayManager.Instance.TriggerFreePlay(SpinCount, BetAmount);
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0) {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>() {
                {"domain", PivStatManager.Instance.GetGameLocation()},
                {"kingdom", "FreePlay"},
                {"phylum", "close"}
            });
        }
        Close();
    }
}

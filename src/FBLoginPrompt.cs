/*
 * Shows a dialog offering a Facebook login reward, with a guest or close choice that just
 * dismisses it. Start caches the Facebook button's sorting order, Init raises that button to order
 * 2, fills the reward text and logs an open event, and Close puts the cached order back, clears
 * the login callback and logs a close event. The OK button runs OnLoginFacebook before closing.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class FBLoginPrompt : DialogView {

    public tk2dTextMesh RewardText;
    public tk2dTextMesh DescriptionText;
    public tk2dUIItem OkButton;
    public tk2dUIItem GuestButton;
    public tk2dUIItem CloseButton;
    public tk2dSprite FacebookButton;

    private int SortingOrder;

    public Action OnLoginFacebook {
        get;
        set;
    }
    
    void Start() {
        // button handlers
        if (OkButton != null) {
            OkButton.OnClick += OkButton_OnClick;
        }
        if (GuestButton != null) {
            // The guest choice has no handler of its own; it dismisses the dialog exactly as the
            // close button does.
            GuestButton.OnClick += CloseButton_OnClick;
        }
        if (CloseButton != null) {
            CloseButton.OnClick += CloseButton_OnClick;
        }

        if (FacebookButton != null)
        {
            // Cached before Init raises the order; Init must come after Start, or the value saved
            // here would already be 2 and Close would restore that.
            SortingOrder = FacebookButton.SortingOrder;
        }
    }
    
    /// <summary>
    /// This INIT should be called as soon as you want to SHOW this dialog.
    /// </summary>
    public void Init() {
        
        // Make sure the FB button can appear on top of this dialog
        if (FacebookButton != null)
        {
            FacebookButton.SortingOrder = 2;
        }
        
        FacebookConfig fbConfig = PlatformConstants.GetConfig<FacebookConfig>();
        if (fbConfig != null && RewardText != null) {
            // For a CreditGrantOnSignup of 500 this reads "500 Credits!"; with no Facebook config
            // the text keeps its prefab value.
            RewardText.text = fbConfig.CreditGrantOnSignup.ToString() + " Credits!";
        }
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0) {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>() {
                {"domain", PivStatManager.Instance.GetGameLocation()},
                {"kingdom", "FBLogin"},
                {"phylum", "open"}
            });
        }
    }

    void CloseButton_OnClick() {
        Close();
    }

    void OkButton_OnClick() {
        // fire off the facebook logic
        if (OnLoginFacebook != null) {
            OnLoginFacebook();
        }
        Close();
    }

    public override void Close() {
        // Restore the Fb button sorting order
        if (FacebookButton != null)
        {
            FacebookButton.SortingOrder = SortingOrder;
        }
        // Cleared so a callback set for one showing can't fire from a later OK press without being
        // set again.
        OnLoginFacebook = null;
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0) {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>() {
                {"domain", PivStatManager.Instance.GetGameLocation()},
                {"kingdom", "FBLogin"},
                {"phylum", "close"}
            });
        }
        base.Close();
    }
}

/*
 * Pops up a dialog promoting one machine picked at random from a list, and loads that machine when
 * the action button is pressed. Start wires the optional buttons and scales the dialog up from
 * zero to its prefab scale over half a second. Init chooses the machine, starts remote image loads
 * for the background, title and gift art, sets the machine art, and logs show events. The chosen
 * name is reused by the close logging and by OpenMachine.
 */
using Holoville.HOTween;
using UnityEngine;
using System.Collections.Generic;
using System;

public class MatchXMachineLoaderDialog: DialogView {
    public tk2dUIItem ActionButton;
	public tk2dUIItem CloseButton;
    public tk2dSprite BGImage;
    public tk2dSprite GiftImage;
	public tk2dSprite MachineSprite;
    public tk2dSprite TitleImage;

    /// <summary>
    /// Set once by Init. Every logging call and the level load read it, so Init must run before
    /// either button is pressed.
    /// </summary>
    private string MachineName { get; set; }

	private void Start() {
        if (ActionButton != null) {
            ActionButton.OnClick += ActionButton_OnClick;
        }

        if (CloseButton != null) {
            CloseButton.OnClick += CloseButton_OnClick;
        }

        // The prefab's scale is captured before it is zeroed, so the tween ends at the designed
        // size.
        Vector3 endingScale = this.transform.localScale;
        transform.localScale = Vector3.zero;
        HOTween.To(this.transform, 0.5f, new TweenParms().Prop("localScale", endingScale));
	}

	public void Init(string[] machineNames, Dictionary<string, object> remoteImageURLs) {
        // Random.Range with int arguments excludes the upper bound, so with three names the index
        // is 0, 1 or 2.
        MachineName = machineNames[UnityEngine.Random.Range(0, machineNames.Length)];

        // A missing key yields an empty URL, which is still passed to LoadRemoteAsset.
        string remoteBGURL = remoteImageURLs.ContainsKey("IntroDialogBG") ? remoteImageURLs["IntroDialogBG"] as string : string.Empty;
        string remoteTitleURL = remoteImageURLs.ContainsKey("IntroDialogTitle") ? remoteImageURLs["IntroDialogTitle"] as string : string.Empty;
		string remoteGiftIcon = remoteImageURLs.ContainsKey("IntroBgIcon") ? remoteImageURLs["IntroBgIcon"] as string : string.Empty;

        StartCoroutine(Util.LoadRemoteAsset(BGImage, remoteBGURL));
        StartCoroutine(Util.LoadRemoteAsset(TitleImage, remoteTitleURL));
		StartCoroutine(Util.LoadRemoteAsset(GiftImage, remoteGiftIcon));

        BGImage.gameObject.SetActive(true);
		// A machine with an entry in RemoteLobbyCardMap uses that downloaded texture, and the
		// sprite is left unchanged if the entry is null. Any other name is looked up as a sprite
		// in the current collection.
		if (Util.RemoteLobbyCardMap.ContainsKey(MachineName)) {
			Texture2D texMachine = Util.RemoteLobbyCardMap[MachineName];
			if (texMachine != null) {
				MachineSprite.SwitchToTexture(texMachine);
			}
		} else {
			MachineSprite.SetSprite(MachineName);
		}

        StatsManager.Instance.LogEvent("MatchXMachineLoaderDialogShow", new Dictionary<string, object> {
            { "source", "lobbyItemClick" },
            { "machine", MachineName }
        });

        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0) {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object> {
                { "domain", "lobbyItemClick" },
                { "kingdom", "matchXMachineLoader" },
                { "phylum", "open" }
            });
        }
	}

    private void CloseButton_OnClick() {
        StatsManager.Instance.LogEvent("MatchXMachineLoaderDialogClose", new Dictionary<string, object> {
            { "source", "lobbyItemClick" },
            { "machine", MachineName }
        });
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0) {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object> {
                { "domain", "lobbyItemClick" },
                { "kingdom", "matchXMachineLoader" },
                { "phylum", "close" }
            });
        }
        Close();
    }

	/// <summary>
	/// The dialog closes, unsubscribing both handlers, before the level load starts.
	/// </summary>
	private void OpenMachine() {
        Close();
		Util.LoadSlotLevel(MachineName, "Remote", false, 0);
	}

	private void ActionButton_OnClick() {
        OpenMachine();
	}

    public override void Close() {
        // Both handlers are unsubscribed on close. Either button may be unassigned, as Start
        // treats them as optional.
        if (ActionButton != null) {
            ActionButton.OnClick -= ActionButton_OnClick;
        }
        if (CloseButton != null) {
            CloseButton.OnClick -= CloseButton_OnClick;
        }
        base.Close();
    }
}

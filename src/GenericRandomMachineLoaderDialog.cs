/*
 * Picks one machine at random from the given names and offers to load it over a remotely fetched
 * background. Start wires both buttons and plays the scale-in tween, and Init chooses the machine
 * and logs the show event. The action button requests the level load and then closes. The close
 * button logs a close event first.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using Holoville.HOTween;
using UnityEngine;

public class GenericRandomMachineLoaderDialog : DialogView
{
    public tk2dUIItem ActionButton;
    public tk2dUIItem CloseButton;
    public tk2dSprite BGImage;

    string MachineName { get; set; }

    void Start()
    {
        if (ActionButton != null)
        {
            ActionButton.OnClick += ActionButton_OnClick;
        }

        if (CloseButton != null)
        {
            CloseButton.OnClick += CloseButton_OnClick;
        }

        Vector3 finalScale = this.transform.localScale;
        this.transform.localScale = Vector3.zero;
        HOTween.To(this.transform, 0.5f, new TweenParms().Prop("localScale", finalScale));
    }

    public void Init(string[] machineNames, string backgroundURL)
    {
        // Integer Random.Range excludes the upper bound, so any index from 0 to Length - 1 can be
        // chosen; with 3 names it returns 0, 1 or 2.
        MachineName = machineNames[UnityEngine.Random.Range(0, machineNames.Length)];
        StartCoroutine(Util.LoadRemoteAsset(BGImage, backgroundURL, 1f, 1f, 2));
        
        BGImage.SortingOrder = 0;
        BGImage.gameObject.SetActive(true);
        
        // Log GenericRandomMachineLoaderDialog Show event
        StatsManager.Instance.LogEvent("GenericRandomMachineLoaderDialogShow", new Dictionary<string, object>
        {
            {"source", "lobbyItemClick"},
            {"machine", MachineName}
        });
        
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>
            {
                {"domain", "lobbyItemClick"},
                {"kingdom", "genericRandomMachineLoader"},
                {"phylum", "open"}
            });
        }
    }

    /// <summary>
    /// The events are logged here before Close runs, since the overridden Close logs nothing.
    /// </summary>
    void CloseButton_OnClick()
    {
        // Log GenericRandomMachineLoaderDialog Close event
        StatsManager.Instance.LogEvent("GenericRandomMachineLoaderDialogClose", new Dictionary<string, object>
        {
            {"source", "lobbyItemClick"},
            {"machine", MachineName}
        });
        
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>
            {
                {"domain", "lobbyItemClick"},
                {"kingdom", "genericRandomMachineLoader"},
                {"phylum", "close"}
            });
        }
        
        Close();        
    }
    
    void OpenMachine()
    {
        Util.LoadSlotLevel(MachineName, "Remote");
    }

    /// <summary>
    /// Loading is requested before Close, and unlike the close button this path logs no close
    /// event.
    /// </summary>
    void ActionButton_OnClick()
    {
        OpenMachine();
        Close();
    }

    public override void Open()
    {
        base.Open();
    }

    public override void Close()
    {
        ActionButton.OnClick -= ActionButton_OnClick;
        CloseButton.OnClick -= CloseButton_OnClick;
        base.Close();
    }
}

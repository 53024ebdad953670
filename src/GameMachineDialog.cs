/*
 * Presents a single slot machine with a caller-supplied image and offers to load it or dismiss the
 * dialog. Init stores the machine name that OpenMachine loads and that the show and cancel logs
 * report. Both buttons end in the overridden Close, which detaches the click handlers, closes the
 * base view and logs a cancel event. Because of that, choosing to open the machine is also logged
 * as a cancel.
 */
using System.Collections.Generic;
using Facebook.Unity;
using Holoville.HOTween;
using UnityEngine;

public class GameMachineDialog : DialogView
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

        // The scale set in the scene is kept as the target. The dialog is shrunk to zero and
        // tweened back over half a second, so it pops in.
        Vector3 finalScale = this.transform.localScale;
        this.transform.localScale = Vector3.zero;
        HOTween.To(this.transform, 0.5f, new TweenParms().Prop("localScale", finalScale));
    }

    public void Init(string machineName, Texture2D image)
    {
        MachineName = machineName;
        // Wraps the texture in a one-sprite collection named Image at two pixels per meter,
        // covering the whole texture with its anchor at the centre; a 256 by 128 image gets its
        // anchor at 128, 64.
        tk2dSpriteCollectionData title = tk2dSpriteCollectionData.CreateFromTexture(image, tk2dSpriteCollectionSize.PixelsPerMeter(2f),new string[]{"Image"},new Rect[]{new Rect(0f,0f,image.width,image.height)}, new Vector2[]{ new Vector2(image.width/2f, image.height/2f)});
        
        BGImage.SetSprite(title, "Image");
        BGImage.SortingOrder = 2;
        BGImage.gameObject.SetActive(true);
        
        // Log GameMachineDialog Show event
        StatsManager.Instance.LogEvent("gameMachineDialogShow", new Dictionary<string, object>
        {
            {"source", "carouselClick"},
            {"machine", MachineName}
        });
        
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>
            {
                {"domain", "carouselClick"},
                {"kingdom", "gameMachine"},
                {"phylum", "open"}
            });
        }
    }

    void CloseButton_OnClick()
    {
        Close();
    }
    
    /// <summary>
    /// Close runs first, so the cancel event is logged before the level load is requested.
    /// </summary>
    void OpenMachine()
    {
        Close();
        Util.LoadSlotLevel(MachineName, "Remote");
    }

    void ActionButton_OnClick()
    {
        OpenMachine();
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
        
        // Log GameMachineDialog Cancel event
        StatsManager.Instance.LogEvent("gameMachineDialogCancel", new Dictionary<string, object>
        {
            {"source", "carouselClick"},
            {"machine", MachineName}
        });
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>
            {
                {"domain", "carouselClick"},
                {"kingdom", "gameMachine"},
                {"phylum", "close"}
            });
        }
    }
}

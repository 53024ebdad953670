/*
 * Offers a set of machines to choose from over a remotely loaded background. Each slot takes its
 * card from the sprite collection or from a remote image. Init stores the names and starts a tween
 * sequence that wires and hides every slot, waits, then reveals the used slots one by one. A click
 * maps the slot to its name, closes the dialog and jumps to that machine. If a mail or calendar
 * reward is attached, it then stores the free-spin count and bet on the user.
 */
using System;
using System.Collections.Generic;
using Engine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

public class GenericMachinePickerDialog : DialogView
{
    public List<GameObject> MachineLoaders;
    public tk2dUIItem CloseButton;
    public tk2dSprite BGImage;

    /// <summary>
    /// Indexed in step with MachineLoaders; slots past the end of this array stay hidden.
    /// </summary>
    string[] MachinesNames;
    
    List<tk2dUIItem> MachineActions;
    List<tk2dSprite> MachineSprites;

    /// <summary>
    /// When set before a machine is picked, the pick grants this item's free spins.
    /// </summary>
    public Mail MailResource { get; set; }
    
    public CalendarItem CalendarItemResource { get; set; }

    /// <summary>
    /// The scene scale is the tween target; the dialog starts at zero and grows to it over half a
    /// second.
    /// </summary>
    void Awake()
    {
        Vector3 finalScale = this.transform.localScale;
        this.transform.localScale = Vector3.zero;
        HOTween.To(this.transform, 0.5f, new TweenParms().Prop("localScale", finalScale));
    }

    public void Init(string[] machines, string backgroundURL, bool showCloseButton = true)
    {
        if (CloseButton != null)
        {
            // A hidden close button gets no handler; removing a handler that was never added, as
            // Close does, has no effect on the delegate.
            if (!showCloseButton)
            {
                CloseButton.gameObject.SetActive(false);
            }
            else
            {
                CloseButton.OnClick += CloseButton_OnClick;
            }
        }

        // Null names stop Init after the close-button setup, so there is no background, no logging
        // and no load sequence.
        if (machines == null)
        {
            Debug.LogError("GenericMachinePickerDialog.cs machine names passed in from config.txt are null");
            return;
        }

        StartCoroutine(Util.LoadRemoteAsset(BGImage, backgroundURL, 1f, 1f, 2));
        
        MachinesNames = machines;
        
        BGImage.SortingOrder = 2;
        BGImage.gameObject.SetActive(true);
        
        // Log GenericMachinePickerDialog Show event
        StatsManager.Instance.LogEvent("GenericMachinePickerDialog", new Dictionary<string, object>
        {
            {"machines", machines}
        });

        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>
            {
                {"domain", PivStatManager.Instance.GetGameLocation()},
                {"kingdom", "genericMachinePicker"},
                {"phylum", "open"}
            });
        }

        StartLoadSequence();
    }
    
    void StartLoadSequence()
    {
        Sequence mySequence = new Sequence();
        // This setup runs as the first step of the sequence when it plays, not at once.
        mySequence.AppendCallback(() =>
        {
            MachineActions = new List<tk2dUIItem>();
            MachineSprites = new List<tk2dSprite>();
            for (int i = 0; i < MachineLoaders.Count; i++)
            {
                // With 6 loaders and 4 names, loaders 4 and 5 are switched off and get no click
                // handler, so MachineActions holds 4 items that line up with names 0 to 3.
                if (i >= MachinesNames.Length)
                {
                    MachineLoaders[i].SetActive(false);
                    continue;
                }

                tk2dUIItem item = MachineLoaders[i].GetComponentInChildren<tk2dUIItem>();
                item.OnClickUIItem += MachineClickedEvent;
                MachineActions.Add(item);

                tk2dSprite sprite = MachineLoaders[i].GetComponentInChildren<tk2dSprite>();
                if (sprite != null)
                {
                    MachineSprites.Add(sprite);

                    // A collection sprite named after the machine is used when present; -1 means
                    // there is none, so the card is fetched from the remote lobby-card path
                    // instead.
                    if (sprite.Collection.GetSpriteIdByName(MachinesNames[i]) != -1)
                    {
                        sprite.SetSprite(MachinesNames[i]);
                    }
                    else
                    {
                        string url = PlatformConstants.REMOTE_GAME_BASE + "/Content/LobbyCards/" + MachinesNames[i] + ".png"; 
                        StartCoroutine(Util.LoadRemoteAsset(sprite, url, 0.25f, 0.25f, 1));
                    }
                }
            }
            
            // Every loader is hidden here, including those just set up, so that the reveal steps
            // below can show them in turn.
            foreach (var matchineIcon in MachineLoaders)
            {
                matchineIcon.SetActive(false);
            }
        });
        // A half-second pause follows, then one reveal per named slot, each followed by 0.1
        // seconds; four names take 0.5 + 0.4 = 0.9 seconds after the setup step.
        mySequence.AppendInterval(0.5f);
        int index = 0;

        foreach (GameObject matchineIcon in MachineLoaders)
        {
            if (index < MachinesNames.Length)
            {
                mySequence.AppendCallback(() => { matchineIcon.SetActive(true); });
                mySequence.AppendInterval(0.1f);
            }
            index++;
        }
        
        mySequence.Play();
    }

    void MachineClickedEvent(tk2dUIItem obj)
    {
        // The slot index comes from MachineActions, which lines up with MachinesNames because
        // skipped loaders were never added.
        int index = MachineActions.IndexOf(obj);
        // An empty or null name is ignored and the dialog stays open.
        if (index < MachinesNames.Length && !string.IsNullOrEmpty(MachinesNames[index]))
        {
            CloseButton_OnClick();
            OpenMachine(MachinesNames[index]);
            
            // The reward is stored after the jump is requested, using the chosen name to look up
            // that machine's bets.
            HandleFeatureAfterMachineClicked(MachinesNames[index]);
        }
    }
    
    void CloseButton_OnClick()        
    {
        Close();
    }

    void OpenMachine(string machineName)
    {
        Close();
        // An existing GameLogic handles the jump; without one the slot level is loaded directly.
        GameLogic gameLogic = GameObject.FindObjectOfType<GameLogic>();
        if (gameLogic != null)
        {
            gameLogic.UI_OnJumpToMachine(machineName, "Remote");
        }
        else
        {
            Util.LoadSlotLevel(machineName, "Remote");
        }
    }
    
    public override void Open()
    {
        base.Open();
    }

    /// <summary>
    /// Detaches every slot handler and the close handler, then logs the pipeline close and a cancel
    /// event; a pick also passes through here, so it is logged as a cancel too.
    /// </summary>
    public override void Close()
    {
        for (int i = 0; i < MachineActions.Count; i++)
        {
            MachineActions[i].OnClickUIItem -= MachineClickedEvent;
        }
        CloseButton.OnClick -= CloseButton_OnClick;
        base.Close();
        
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>
            {
                {"domain", PivStatManager.Instance.GetGameLocation()},
                {"kingdom", "genericMachinePicker"},
                {"phylum", "close"}
            });
        }
        
        StatsManager.Instance.QuickEvent("GenericMachinePickerDialogCancel");
    }
    
    /// <summary>
    /// Mail is handled before the calendar item; when both are set, the calendar values overwrite
    /// the mail ones because both write the same two resources.
    /// </summary>
    public void HandleFeatureAfterMachineClicked(string machineName)
    {
        if (MailResource != null)
        {
            UserManager.Instance.User.SetResource("mailFreespins", MailResource.ResourceAmount);
            // A bet above zero is used as it is; otherwise the first bet returned for the user's
            // level and this machine becomes the reward bet, and a null list leaves it unset.
            if (MailResource.BetAmount > 0)
            {
                UserManager.Instance.User.SetResource("mailFreespinsBetAmountReward", MailResource.BetAmount);
            }
            else
            {
                List<Bet> availableBets = Util.GetBets(UserManager.Instance.User.Level.LevelNum, machineName);;
                if (availableBets != null)
                {
                    double defaultBetForMachine = availableBets[0].BetAmount;
                    UserManager.Instance.User.SetResource("mailFreespinsBetAmountReward", defaultBetForMachine);
                }
            }
        }

        if (CalendarItemResource != null)
        {
            // The calendar item is cast to the free-spin type to read its amount and bet.
            FreeSpinCalendarItem calendarItem = CalendarItemResource as FreeSpinCalendarItem;
            
            UserManager.Instance.User.SetResource("mailFreespins", calendarItem.ResourceAmount);
            
            if (calendarItem.BetAmount > 0)
            {
                UserManager.Instance.User.SetResource("mailFreespinsBetAmountReward", calendarItem.BetAmount);
            }
            else
            {
                List<Engine.Bet> availableBets = Util.GetBets(UserManager.Instance.User.Level.LevelNum, machineName);;
                if (availableBets != null)
                {
                    double defaultBetForMachine = availableBets[0].BetAmount;
                    UserManager.Instance.User.SetResource("mailFreespinsBetAmountReward", defaultBetForMachine);
                }
            }
        }
    }
}

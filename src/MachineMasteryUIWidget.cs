/*
 * Shows a machine's mastery progress: level thresholds, the current mastery set with achieved and
 * locked levels, the next level icon and the user's biggest win on the machine. Init stores the
 * machine name and refreshes the display. Clicking the container refreshes it again and opens an
 * info overlay, which the X button closes. Nothing is updated unless the MachineMastery experiment
 * is above zero and a machine name has been set.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MachineMasteryUIWidget : MonoBehaviour
{
    public GameObject Container;
    public List<MachineMasterySet> MasterySetLevels;
    public tk2dUIItem ContainerBox;
    public tk2dTextMesh BiggestWinText;
    private string MachineName;

    [Header("Mastery Overlay")]
    public GameObject MasteryInfoOverlay;
    public tk2dUIItem XButton;
    public tk2dTextMesh NextLevelText;
    public tk2dTextMesh BiggestWinDialogText;
    public List<tk2dTextMesh> LevelTextList;
    public List<tk2dSprite> NextLevelIcons;
    public List<MasteryLevelIconContainer> LevelIcons;


    /// <summary>
    /// Click handlers are attached only to the UI items that are set.
    /// </summary>
    private void Start()
    {
        if (XButton != null)
        {
            XButton.OnClick += XButton_Click;
        }
        if (ContainerBox != null)
        {
            ContainerBox.OnClick += Container_Click;
        }
    }

    public void Init(string machineName)
    {
        MachineName = machineName;
        // MasteryInfoOverlay must be assigned, and the overlay starts hidden on each Init.
        MasteryInfoOverlay.SetActive(false);
        UpdateState();
    }


    public void UpdateState()
    {
        var user = UserManager.Instance.User;
        if (UserManager.Instance.GetExperiment("MachineMastery") > 0 && MachineName != null)
        {
            UpdateBiggestWin();
            var masteryLevel = UserManager.Instance.GetMasteryLevelForMachine(MachineName);
            
            // LevelTextList is indexed by threshold position, so it needs at least as many entries
            // as there are thresholds.
            for (int i = 0; i < masteryLevel.Thresholds.Count; i++)
            {
                var val = masteryLevel.Thresholds[i];
                LevelTextList[i].text = Util.CreditFormat(val, true, true);
            }

            // Every set not named after the current mastery level is hidden here; the matching set
            // is shown further down.
            var setsToDeactivate = MasterySetLevels.Where(s => s.MasterySetName != masteryLevel.Name).ToList();
            foreach (var set in setsToDeactivate)
            {
                set.gameObject.SetActive(false);
            }

            if (masteryLevel.NextLevel != null)
            {
                foreach (var icon in NextLevelIcons)
                {
                    // Icons are chosen by GameObject name. With a next level named "2", only the
                    // object named "NextLevel2" is shown.
                    if (icon.gameObject.name == "NextLevel" + masteryLevel.NextLevel.LevelName)
                    {
                        icon.gameObject.SetActive(true);
                    }
                    else
                    {
                        icon.gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                //hide all icons, no more levels
                foreach (var icon in NextLevelIcons)
                {
                    icon.gameObject.SetActive(false);
                }
                NextLevelText.gameObject.SetActive(false);
            }

            // Icon containers follow the same name rule: those whose LevelName matches are shown
            // and the rest are hidden.
            var iconContainersToShow = LevelIcons.Where(s => s.LevelName == masteryLevel.Name).ToList();

            foreach (var set in iconContainersToShow)
            { 
                foreach (var icon in set.Icons)
                { 
                    icon.gameObject.SetActive(true);
                }
            }

            var iconsToDeactivate = LevelIcons.Where(s => s.LevelName != masteryLevel.Name).ToList();

            foreach (var set in iconsToDeactivate)
            {
                foreach (var icon in set.Icons)
                {
                    icon.gameObject.SetActive(false);
                }
            }


            MachineMasterySet activeMasterySet = MasterySetLevels.FirstOrDefault(s => s.MasterySetName == masteryLevel.Name);
            if (activeMasterySet != null)
            {
                activeMasterySet.gameObject.SetActive(true);
                
                for (int i = 0; i < activeMasterySet.Levels.Count; i++)
                {
                    
                    // Entries below the current level count as achieved. At Level 2 with four
                    // entries, indices 0 and 1 show achieved and indices 2 and 3 show locked.
                    if (masteryLevel.Level > i)
                    {
                        activeMasterySet.Levels[i].StateAchieved.SetActive(true);
                        activeMasterySet.Levels[i].StateUnachieved.SetActive(false);
                    }
                    else
                    {
                        activeMasterySet.Levels[i].StateAchieved.SetActive(false);
                        activeMasterySet.Levels[i].StateUnachieved.SetActive(true);
                    }
                }
            }
            else
            {
                // When no set matches the level name, the first set is shown with every level
                // locked, so MasterySetLevels needs at least one entry.
                activeMasterySet = MasterySetLevels[0];
                activeMasterySet.gameObject.SetActive(true);
                //Default state. All locks, first name
                for (int i = 0; i < activeMasterySet.Levels.Count; i++)
                {
                    activeMasterySet.Levels[i].StateAchieved.SetActive(false);
                    activeMasterySet.Levels[i].StateUnachieved.SetActive(true);
                }
                
            }
        }
    }

    private void UpdateBiggestWin()
    {
        // The dialog copy is updated only together with the main text, and both use the same
        // formatted value.
        if (BiggestWinText != null)
        {
            var highestWin = UserManager.Instance.GetHighestWinForMachine(MachineName);
            var winText = Util.CreditFormat(highestWin);
            BiggestWinText.text = winText;
            if (BiggestWinDialogText != null)
            {
                BiggestWinDialogText.text = winText;
            }
        }
    }

    private void XButton_Click()
    {
        MasteryInfoOverlay.SetActive(false);
    }

    private void Container_Click()
    {
        // Refreshing before opening makes the overlay show the current thresholds and biggest win.
        UpdateState();
        MasteryInfoOverlay.SetActive(true);
        StatsManager.Instance.LogEvent("MachineMasteryUIClicked", new Dictionary<string, object> { { "Source", MachineName } } );
    }

}

/*
 * Machine-unlocked toaster that loads the most recently unlocked slot machine when clicked.
 * SetUnlockedMachines picks the machine. The click handler logs the click, closes dialogs, hides
 * the UI camera and starts loading.
 */
using Assets.SlotMachineLogic;
using UnityEngine;

public class MachineUnlockedToaster : ToasterView
{
  private string CurrentMachineToLoad { get; set; }

  void Start()
  {
    if (ClickArea != null)
    {
      ClickArea.OnClickUIItem += ClickHandler;
    }
  }

  void ClickHandler(tk2dUIItem btn)
  {
    // Unsubscribing first makes the click one-shot, so repeated taps cannot start the load twice.
    ClickArea.OnClickUIItem -= ClickHandler;
    // High-roller access is granted when any high-roller config's Id equals the machine name.
    bool isHighRollerAccess = false;
    var highRollerConfigs = UserManager.Instance.User.LastBundleConfig.HighRollerConfigs;
    if (highRollerConfigs != null)
    {
      foreach (var hrc in highRollerConfigs)
      {
        if (hrc.Id == CurrentMachineToLoad)
        {
          isHighRollerAccess = true;
          break;
        }
      }
    }

    StatsManager.Instance.LogEvent("MachineUnlockToasterClicked", new System.Collections.Generic.Dictionary<string, object>()
    {
      {"Level", UserManager.Instance.User.Level.LevelNum}
    });

    var unavailableBundle = ConfigManager.Instance.Bundles.Find(b => b.Name == this.CurrentMachineToLoad);
    var logic = FindObjectOfType<UILogic>();
    if (logic != null)
    {
      logic.DialogManager.CloseAllDialogs();
      logic.Camera.gameObject.SetActive(false);
    }

    Util.LoadSlotLevel(this.CurrentMachineToLoad, unavailableBundle.LoadType, isHighRollerAccess);
  }

  public override void Populate(Assets.SlotMachineLogic.ToasterConfig config)
  {
    Config = config;
    InitVFXSFXToaster();
  }

  public void SetUnlockedMachines(System.Collections.Generic.List<string> unlockedMachines)
  {
    if (unlockedMachines != null)
    {
      // Takes the last name in the list; a null list leaves the previous choice in place.
      CurrentMachineToLoad = unlockedMachines[unlockedMachines.Count - 1];
    }
  }
}

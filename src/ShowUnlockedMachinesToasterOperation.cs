/*
 * When the "MachineUnlockToaster" experiment is on, counts the lobby machines the user has
 * unlocked and compares the count with the user resource "CurrentNumOfUnlockedMachines". If the
 * count grew, it shows a toaster naming the new machines. A machine counts when its level or VIP
 * requirement is met or it was purchased. Machines unlocked by an active UnlockMachinesModifier or
 * targeted by the active challenge are left out, so temporary unlocks never trigger the toaster.
 * The first run with a zero stored count only records the count, and Complete is called in every
 * case.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.SlotMachineLogic;
using Engine;
using UnityEngine;

public class ShowUnlockedMachinesToasterOperation : MachineViewOperation
{
  UILogic UI;

  public ShowUnlockedMachinesToasterOperation(SimpleMachineView view, UILogic ui) : base(view)
  {
    Skippable = false;
    UI = ui;
  }

  protected override IEnumerator Process()
  {
    if (UserManager.Instance.GetExperiment("MachineUnlockToaster") > 0)
    {
      List<string> currentlyUnlockedMachines = GetCurrentUnlockedMachines();
      if (currentlyUnlockedMachines != null && currentlyUnlockedMachines.Count > 0)
      {
        Resource resource = UserManager.Instance.User.GetResource("CurrentNumOfUnlockedMachines");
        if (resource.Count == 0) //Set initial count of unlocked machines when playing for the first time.
        {
          UserManager.Instance.User.SetResource("CurrentNumOfUnlockedMachines", currentlyUnlockedMachines.Count);
        }
        else if (resource.Count < currentlyUnlockedMachines.Count) //Compare the current amount of unlocked machines with the stored count.
        {
          ToasterConfig config = new ToasterConfig();
          config.AnimateInTimeInSec = 0.5f;
          config.AnimateStayOnTimeInSec = 5f;
          config.AnimateOutTimeInSec = 0.5f;
          config.StartPosition = new Vector3(235f, 75f, -21f);
          config.EndPosition = new Vector3(235f, -110f, -21f);
          
          List<string> newUnlockedMachines = new List<string>();
          // The new machines are taken as the last N names in lobby order; with 5 stored and 7
          // now, entries 5 and 6 are listed.
          int machinesUnlocked = (int)(currentlyUnlockedMachines.Count - resource.Count);
          for (int i = 0; i < machinesUnlocked; i++)
          {
            newUnlockedMachines.Add(currentlyUnlockedMachines[currentlyUnlockedMachines.Count - machinesUnlocked + i]);
          }

          // The count is stored before the toaster shows, so the same machines are not announced
          // again.
          UserManager.Instance.User.SetResource("CurrentNumOfUnlockedMachines", currentlyUnlockedMachines.Count);

          if (newUnlockedMachines.Count > 0)
          {
            View.Root.UI.ShowMachineUnlockedToaster(config, newUnlockedMachines);
          }
        }
      }
    }

    Complete();
    yield break;
  }

  private List<string> GetCurrentUnlockedMachines()
  {
    List<LobbyItem> lobbyLayout = ConfigManager.Instance.LobbyLayout;
    List<string> unlockedMachines = new List<string>();
    foreach (LobbyItem lobbyItem in lobbyLayout)
    {
      if (IsFeaturedMachineOrEventOrChallenge(lobbyItem.Name))
      {
        continue;
      }

      // Meeting any one of the three conditions is enough.
      if (IsLevelRequirementSatisfied(lobbyItem.Level) || IsVIPRequirementSatisfied(lobbyItem.VIPTier) || IsPurchased(lobbyItem.Name))
      {
        unlockedMachines.Add(lobbyItem.Name);
      }
    }

    return unlockedMachines;
  }

  private bool IsLevelRequirementSatisfied(int level)
  {
    return UserManager.Instance.User.Level.LevelNum >= level;
  }

  private bool IsVIPRequirementSatisfied(int vip)
  {
    // A VIP value of 0 never satisfies the check, so items without a VIP tier rely on level or
    // purchase.
    return VIPUserEx.GetVIPPoints(UserManager.Instance.User) >= vip && vip > 0;
  }

  private bool IsPurchased(string machineName)
  {
    return Util.WasMachinePurchased(machineName);
  }

  private bool IsFeaturedMachineOrEventOrChallenge(string machineName)
  {
    UnlockMachinesModifier unlockModifier = Modifier.GetFirstActive<UnlockMachinesModifier>();
    // An "All" entry in the modifier's list excludes every machine.
    bool wasUnlockedByEvent = unlockModifier != null && unlockModifier.Machines.IndexOf("All") != -1;
    bool wasUnlockedByFeaturedMachine =
        wasUnlockedByEvent ||
        (unlockModifier != null && unlockModifier.Machines.IndexOf(machineName) != -1 ||
        (ChallengeManager.Instance.ActiveChallenge != null && Radical.IndexOf<string>(ChallengeManager.Instance.ActiveChallenge.TargetMachines, machineName) != -1));

    return wasUnlockedByFeaturedMachine;
  }
}

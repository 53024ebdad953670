/*
 * Shows one machine mastery set, chosen by name, with each of its level markers in the achieved or
 * unachieved state. Sets with other names are hidden. When none match, the first set is shown with
 * every marker unachieved.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MasteryToasterUI : MonoBehaviour
{
  [Header("UI ELEMENTS")]
  public GameObject Toaster;

  public tk2dTextMesh Label;

  public MachineMasterySet[] MasterySetLevels;

  public void UpdateUI(Engine.MachineMasteryLevel masteryLevel)
  {
    List<MachineMasterySet> disable = MasterySetLevels.Where(s => s.MasterySetName != masteryLevel.Name).ToList();
    foreach (var d in disable)
    {
      d.gameObject.SetActive(false);
    }

    var masterySetToUpdate = MasterySetLevels.FirstOrDefault(s => s.MasterySetName == masteryLevel.Name);
    if (masterySetToUpdate != null)
    {
      masterySetToUpdate.gameObject.SetActive(true);
      for (int i = 0; i < masterySetToUpdate.Levels.Count; i++)
      {
        // Level counts achieved markers from the start. For example, Level 2 with four markers
        // marks indices 0 and 1 achieved and indices 2 and 3 unachieved.
        if (masteryLevel.Level > i)
        {
          masterySetToUpdate.Levels[i].StateAchieved.SetActive(true);
          masterySetToUpdate.Levels[i].StateUnachieved.SetActive(false);
        }
        else
        {
          masterySetToUpdate.Levels[i].StateAchieved.SetActive(false);
          masterySetToUpdate.Levels[i].StateUnachieved.SetActive(true);
        }
      }
    }
    else
    {
      // Every set was hidden above, so this fallback needs at least one entry.
      masterySetToUpdate = MasterySetLevels[0];
      masterySetToUpdate.gameObject.SetActive(true);
      for (int i = 0; i < masterySetToUpdate.Levels.Count; i++)
      {
        masterySetToUpdate.Levels[i].StateAchieved.SetActive(false);
        masterySetToUpdate.Levels[i].StateUnachieved.SetActive(true);
      }
    }
  }
}

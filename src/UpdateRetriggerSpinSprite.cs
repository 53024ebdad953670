/*
 * Picks a sprite showing how many free spins the last spin re-awarded, using the same search for
 * the first active secondary machine that the retrigger text uses. The count is matched against an
 * inspector list of amount and sprite name pairs, and a single retrigger on a
 * PersistentStateMachine hides the grandparent object instead.
 */
using Engine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UpdateRetriggerSpinSprite : MonoBehaviour
{
    public tk2dSprite retriggerSprite;
    /// <summary>
    /// Each entry pairs one retrigger count with the sprite name to show for it.
    /// </summary>
    public List<RetriggerAmountName> RetriggerSprites = new List<RetriggerAmountName>();

    void Awake()
    {
        if (retriggerSprite != null)
        {
            UILogic UI = FindObjectOfType<UILogic>();
            if (UI != null)
            {
                SimpleMachineRoot.SecondaryMachine machine = UI.SimpleRoot.SecondaryMachines.FirstOrDefault(delegate (SimpleMachineRoot.SecondaryMachine candidate)
                {
                    return candidate.View.gameObject.activeSelf == true;
                });
                if(machine != null)
                {
                    double retriggers = 0;
                    if (machine.View is SimpleMachineView)
                    {
                        SimpleMachineView view = (SimpleMachineView)machine.View;
                        var resources = view.LastSpinResult.Spin.AllWinnings();
                        retriggers = view.GetCurrentRetriggerAmount(resources);

                        if (retriggers == 1 && machine.View.Machine is PersistentStateMachine)
                        {
                            gameObject.transform.parent.parent.gameObject.SetActive(false);
                        }
                        else
                        {
                            // Every entry is checked and a later match overwrites an earlier one,
                            // so with duplicate amounts the last entry wins; with no match the
                            // sprite stays as it was.
                            foreach (RetriggerAmountName name in RetriggerSprites)
                            {
                                // The int amount is compared with the double count, so a
                                // fractional count such as 2.5 matches no entry.
                                if (name.RetriggerAmount == retriggers)
                                {
                                    retriggerSprite.SetSprite(name.SpriteName);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}

/// <summary>
/// Serializable so Unity can show and edit the list entries in the inspector.
/// </summary>
[System.Serializable]
public class RetriggerAmountName
{
    public string SpriteName;
    public int RetriggerAmount;
}

/*
 * Keeps two counters for a free-spin session on one machine: spins made so far, shown as each spin
 * starts, and total free spins granted, shown as each spin stops. Both are set when the component
 * is enabled, with the total taken from the user's "FreeSpin" resource count. The total grows
 * whenever that count rises above the number of spins expected to remain, which catches spins
 * awarded mid-session. Each text mesh picks a counter through isTotal and adds its own modifier.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine;

public class FreespinMeter : MonoBehaviour {

    public SimpleMachineView AttachedMachine;
    public List<MachineFreespinText> TextMeshes;
    
    private int respinCount;
    private double totalFreeSpins;
    private double currentFreeSpins;

    // Use this for initialization
    void Awake()
    {
        // Handlers are attached once in Awake, so they stay attached across disable and enable;
        // OnEnable only resets the counts.
        AttachedMachine.OnSpinStartReceiver += OnSpinStart;
        AttachedMachine.OnSpinStoppedReceiver += OnSpinStop;
    }

    void OnEnable()
    {
        ResetValues();
    }

    public void OnSpinStart(Spin spin)
    {
        respinCount++;
        // Example: a session starts with 10, so the first spin expects 9 left. If the resource
        // reads 12, 3 spins were added, the total becomes 13 and the expected count becomes 12.
        currentFreeSpins--;

        double fgsUser = UserManager.Instance.User.GetResource("FreeSpin").Count;
        if (fgsUser > currentFreeSpins)
        {
            totalFreeSpins = totalFreeSpins + (fgsUser - currentFreeSpins);
            currentFreeSpins = fgsUser;
        }
        
        foreach (MachineFreespinText text in TextMeshes)
        {
            if (!text.isTotal)
            {
                // respinCount is 1 on the first spin, so with a modifier of 0 the text shows how
                // many spins have begun.
                text.textMesh.text = (respinCount + text.modifier).ToString();
            } 
        }
    }

    public void OnSpinStop(Spin spin)
    {
        foreach (MachineFreespinText text in TextMeshes)
        {
            if (text.isTotal)
            {
                text.textMesh.text = (totalFreeSpins + text.modifier).ToString();
            }
        }
    }

    public void ResetValues()
    {
        respinCount = 0;

        totalFreeSpins = UserManager.Instance.User.GetResource("FreeSpin").Count;
        currentFreeSpins = totalFreeSpins;

        foreach (MachineFreespinText text in TextMeshes)
        {
            if (text.isTotal)
            {
                text.textMesh.text = (totalFreeSpins + text.modifier).ToString();
            }
            else
            {
                text.textMesh.text = (respinCount + text.modifier).ToString();
            }
        }
    }
}

[System.Serializable]
public class MachineFreespinText
{
    public tk2dTextMesh textMesh;
    [Tooltip("If not total, will assume it's current number of respins")]
    public bool isTotal;
    [Tooltip("Will add this number to the numeric total")]
    public int modifier;
}

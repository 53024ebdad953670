using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

/// <summary>
/// Expands the wilds of a spin: every reel showing a wild gets ExpandedWildPrefab over the whole
/// reel until the next spin.
/// </summary>
public class ExpandingWildFeatureView : MonoBehaviour
{
    public GameObject ExpandedWildPrefab;

    private List<GameObject> Expanded = new List<GameObject>();

    public void Init(SimpleMachineView view)
    {
        foreach (GameObject expanded in Expanded)
        {
            Destroy(expanded);
        }
        Expanded.Clear();

        MachineSymbols symbols = view.LastSpinResult.Spin.Result.MachineSymbols;
        if (ExpandedWildPrefab == null || symbols == null)
        {
            return;
        }
        for (int reel = 0; reel < symbols.Count && reel < view.Reels.Count; reel++)
        {
            if (symbols[reel].Any(s => s != null && s.IsWild()))
            {
                GameObject expanded = ExpandedWildPrefab.InstantiateOnParent(view.Reels[reel].transform);
                expanded.transform.localPosition = new Vector3(0f, 0f, -1f);
                Expanded.Add(expanded);
            }
        }
    }
}

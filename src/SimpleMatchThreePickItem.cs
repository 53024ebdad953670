/*
 * Shows one pick item's states: picked with a revealed asset, matched, or disabled. Select hides
 * every asset sprite, then shows the first one whose asset name equals the given name. It throws
 * an exception if no sprite matches.
 */
using System;
using System.Linq;
using UnityEngine;

public class SimpleMatchThreePickItem : tk2dUIItem
{
    public GameObject PickedState;
    public GameObject DisabledState;
    public GameObject MatchedState;
    public PickMatchThreeResult[] Selectables;
    public SimpleTransition PickTransition;

    public void Select(string asset)
    {
        PickedState.SetActive(true);
        DisabledState.SetActive(false);
        MatchedState.SetActive(false);

        foreach (PickMatchThreeResult s in Selectables)
        {
            s.SelectedSprite.SetActive(false);
        }

        PickMatchThreeResult selectedItem = Selectables.Where(s => s.AssetName == asset).FirstOrDefault();

        if (selectedItem == null)
        {
            throw new Exception("Asset name does not exist in the Selectables array: " + asset + ".  Please ensure the bonus config has correct asset names, and everything is wired correctly.");
        }

        selectedItem.SelectedSprite.SetActive(true);
    }

    public void Match()
    {
        DisabledState.SetActive(false);
        // PickedState is left unchanged, so a matched item keeps its revealed asset visible
        // alongside the matched state.
        MatchedState.SetActive(true);
    }

    public void Disable()
    {
        PickedState.SetActive(false);
        DisabledState.SetActive(true);
        MatchedState.SetActive(false);
    }
}

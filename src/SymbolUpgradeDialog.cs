/*
 * Lists the upgradeable symbols of a slot config in a grid of container slots, one SymbolContainer
 * per symbol, together with the user's UpgradeTokens count. Init builds the tiles and logs each
 * symbol's upgrade count. After any tile's upgrade button fires, Reset redraws every tile and the
 * token count from the user's current resources.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Engine;
using RTTournaments;

public class SymbolUpgradeDialog : DialogView
{
    public tk2dUIItem BuyButton;

    public tk2dUIItem CloseButton;

    public tk2dUIItem InfoButton;

    public tk2dTextMesh UpgradeResource;

    public Transform[] Containers;

    public GameObject SymbolContainerPrefab;

    // Use this for initialization
    private void Awake()
    {
        if (CloseButton != null)
        {
            CloseButton.OnClick += CloseButton_OnClick;
        }

        if (InfoButton != null)
        {
            InfoButton.OnClick += InfoButton_OnClick;
        }
    }

    private void CloseButton_OnClick()
    {
        this.Close();
    }

    private void InfoButton_OnClick()
    {
    }

    public void Init(SlotConfig config, tk2dSpriteCollectionData artset)
    {
        List<Symbol> symbols = config.Symbols;
        // Slots past the symbol count stay empty, and extra symbols get no tile.
        for(int i = 0; i < Containers.Length; i++)
        {
            if(i < symbols.Count)
            {
                GameObject go = Util.InstantiateOnParent(SymbolContainerPrefab, Containers[i]);
                SymbolContainer container = go.GetComponent<SymbolContainer>();
                if(container != null)
                {
                    container.Init(symbols[i], artset, config, this);
                    // This handler is added after the tile's own handler from its Init, so it runs
                    // after the upgrade and redraws from the updated counts.
                    container.UpgradeButton.OnClick += () =>
                    {
                        this.Reset(config, artset);
                    };
                }
            }
        }

        if (UpgradeResource != null)
        {
            UpgradeResource.text = UserManager.Instance.User.GetResource("UpgradeTokens").Count.ToString();
        }

        Dictionary<string, object> upgradeDict = new Dictionary<string, object>();
        // Every config symbol is logged, including any that had no slot.
        foreach (Symbol s in symbols)
        {
            upgradeDict["level_" + s.Name] = UserManager.Instance.User.GetResource(config.Name + s.Name).Count;
        }
        StatsManager.Instance.LogEvent("upgradeDialogView", upgradeDict, false, 0L, true, 0d);

    }
    protected void Reset(SlotConfig config, tk2dSpriteCollectionData artset)
    {
        List<Symbol> symbols = config.Symbols;
        for (int i = 0; i < Containers.Length; i++)
        {
            if (i < symbols.Count)
            {
                // Assumes the tile made in Init is the first child of each slot.
                SymbolContainer container = Containers[i].GetChild(0).GetComponent<SymbolContainer>();
                if (container != null)
                {
                    container.Reset(symbols[i], artset, config);
                }
            }
        }

        if (UpgradeResource != null)
        {
            UpgradeResource.text = UserManager.Instance.User.GetResource("UpgradeTokens").Count.ToString();
        }
    }
}

/*
 * One symbol's tile in the upgrade dialog. Init hooks the upgrade and info buttons to closures
 * over the symbol, config, art set and parent dialog, then calls Reset to draw the tile from the
 * user's upgrade resource for that symbol. The resource key is the config name followed by the
 * symbol name. Its count is the number of upgrades done, so the shown level is count + 1 and the
 * next cost is SymbolUpgradeCosts[count].
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Engine;
using RTTournaments;

public class SymbolContainer : MonoBehaviour
{
    public tk2dSprite SymbolPic;

    public tk2dTextMesh SymbolLevel;

    public tk2dTextMesh UpgradeCost;

    public tk2dSprite UpgradeIcon;

    public tk2dUIItem UpgradeButton;

    public tk2dUIItem InfoButton;

    public tk2dUIItem InfoButton2;

    public void Init(Symbol symbol, tk2dSpriteCollectionData artset, SlotConfig config, DialogView dialog)
    {
        string name = config.Name;
        // With no config name, no handlers are added and the buttons do nothing.
        if (name!=null)
        {
            UpgradeButton.OnClick += () =>
            {
                UpgradeSymbol(symbol, config, artset);
            };
            InfoButton.OnClick += () =>
            {
                ShowSymbolInfoDialog(symbol, artset, config, dialog);
            };
            InfoButton2.OnClick += () =>
            {
                ShowSymbolInfoDialog(symbol, artset, config, dialog);
            };
        }

        Reset(symbol, artset, config);
    }

    protected void UpgradeSymbol(Symbol symbol, SlotConfig config, tk2dSpriteCollectionData artset)
    {
        // On success the level text is refreshed here. If an hourly-bonus machine is in the scene,
        // every one of its reels redraws its symbols. Each reel must be an UpgradeableReelView,
        // since the cast result is used without a null check.
        if (UserManager.Instance.CanUpgradeSymbol(symbol, config, true))
        {
            UserManager.Instance.UpgradeSymbol(symbol, config, "SymbolUpgradeDialog");

            SymbolLevel.text = (UserManager.Instance.User.GetResource(config.Name + symbol.Name).Count + 1).ToString();

            HourlyBonusMachineRoot root = GameObject.FindObjectOfType<HourlyBonusMachineRoot>();

            if (root != null)
            {
                foreach (SimpleReelView reel in root.MainMachineView.Reels)
                {
                    (reel as UpgradeableReelView).UpdateSymbols();
                }
            }
        }
    }
    protected void ShowSymbolInfoDialog(Symbol symbol, tk2dSpriteCollectionData artset, SlotConfig config, DialogView dialog)
    {
        UILogic logic = UnityEngine.Object.FindObjectOfType<UILogic>();
        SymbolInfoDialog d = logic.DialogManager.CreateDialog<SymbolInfoDialog>("SymbolInfoDialog");
        if (d != null)
        {
            d.Init(symbol, artset, config);

            logic.DialogManager.Queue(d);
        }
        // The parent dialog closes even when the info dialog could not be created.
        dialog.Close();
    }

    public void Reset(Symbol symbol, tk2dSpriteCollectionData artset, SlotConfig config)
    {
        string name = config.Name;
        if (UpgradeCost != null)
        {
            UpgradeCost.text = config.SymbolUpgradeCosts[(int)UserManager.Instance.User.GetResource(config.Name + symbol.Name).Count].ToString();
        }

        if (SymbolPic != null && artset != null && name != null)
        {
            UserManager.Instance.SetUpgradedSymbolAsset(symbol, SymbolPic, artset, name);
        }

        if (SymbolLevel != null)
        {
            SymbolLevel.text = (UserManager.Instance.User.GetResource(name + symbol.Name).Count + 1).ToString();
        }
        if (name!=null)
        {
            // One of the two buttons in this spot is shown: upgrade when an upgrade is possible,
            // otherwise the second info button.
            if (UserManager.Instance.CanUpgradeSymbol(symbol, config, false))
            {
                UpgradeButton.gameObject.SetActive(true);
                InfoButton2.gameObject.SetActive(false);
            }
            else
            {
                UpgradeButton.gameObject.SetActive(false);
                InfoButton2.gameObject.SetActive(true);
            }
        }

        // Example: with four costs, a count of 3 shows level 4, and 4 >= 4 hides the cost and its
        // icon as the top level.
        if (UserManager.Instance.User.GetResource(name + symbol.Name).Count + 1 >= config.SymbolUpgradeCosts.Count)
        {
            UpgradeCost.gameObject.SetActive(false);
            UpgradeIcon.gameObject.SetActive(false);
        }
    }
}

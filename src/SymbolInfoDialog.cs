/*
 * Detail view for one upgradeable symbol: its pay table at the current level, its level, the
 * upgrade cost and the user's UpgradeTokens. Init fills the view through SetDialogValues, wires
 * the close button to reopen SymbolUpgradeDialog and the upgrade button to upgrade in place, and
 * logs the view. After a successful upgrade, SetDialogValues runs again and the machine's reels
 * redraw their symbols.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;

public class SymbolInfoDialog:DialogView
{
    public tk2dUIItem BuyButton;

    public tk2dUIItem CloseButton;

    public tk2dUIItem InfoButton;

    public tk2dUIItem BackButton;

    public tk2dUIItem UpgradeButton;

    public GameObject PriceSection;

    public tk2dTextMesh SymbolLevel;

    public tk2dTextMesh UpgradeCost;

    public tk2dTextMesh FullyUpgraded;

    public tk2dTextMesh NotEnough;

    public tk2dTextMesh UpgradeResource;

    public tk2dTextMesh Counts;

    public tk2dTextMesh DotDotDot;

    public tk2dTextMesh Pays;

    public List<string> NonCreditSymbols;
    public tk2dSprite SymbolImage;

    // Use this for initialization
    private void Awake()
    {
        if (InfoButton != null)
        {
            InfoButton.OnClick += InfoButton_OnClick;
        }
    }

    private void InfoButton_OnClick()
    {
    }

    private void BackButton_OnClick()
    {
    }

    private void UpgradeButton_OnClick()
    {
    }

    public void Init(Symbol symbol, tk2dSpriteCollectionData artset, SlotConfig config)
    {
        SetDialogValues(symbol, config, artset);
        // Closing returns to the symbol upgrade list instead of just dismissing this dialog.
        CloseButton.OnClick += () =>
        {
            ShowSymbolUpgradeDialog(config, artset);
        };
        UpgradeButton.OnClick += () =>
        {
            UpgradeSymbol(symbol, config, artset);
        };

        // The logged symbol_level is the raw upgrade count, one less than the level shown.
        StatsManager.Instance.LogEvent("symbolInfoDialogView", new Dictionary<string, object>()
        {
            {"symbol", symbol.Name },
            {"symbol_level", UserManager.Instance.User.GetResource(config.Name + symbol.Name).Count},
        }, false, 0L, true, 0d);
    }
    protected void ShowSymbolUpgradeDialog(SlotConfig config, tk2dSpriteCollectionData artset)
    {
        UILogic logic = UnityEngine.Object.FindObjectOfType<UILogic>();
        SymbolUpgradeDialog d = logic.DialogManager.CreateDialog<SymbolUpgradeDialog>("SymbolUpgradeDialog");
        if (d != null)
        {
            d.Init(config, artset);
            logic.DialogManager.Queue(d);
        }
        this.Close();
    }

    protected void UpgradeSymbol(Symbol symbol, SlotConfig config, tk2dSpriteCollectionData artset)
    {
        if (UserManager.Instance.CanUpgradeSymbol(symbol, config, true))
        {
            UserManager.Instance.UpgradeSymbol(symbol, config, "SymbolInfoDialog");
            SetDialogValues(symbol, config, artset);
            HourlyBonusMachineRoot root = GameObject.FindObjectOfType<HourlyBonusMachineRoot>();

            if(root != null)
            {
                foreach (SimpleReelView reel in root.MainMachineView.Reels)
                {
                    (reel as UpgradeableReelView).UpdateSymbols();
                }
            }
        }
    }

    private void SetDialogValues(Symbol symbol, SlotConfig config, tk2dSpriteCollectionData artset)
    {
        if (UpgradeResource != null)
        {
            UpgradeResource.text = UserManager.Instance.User.GetResource("UpgradeTokens").Count.ToString();
        }
        // The pay table is three text columns built in step, one line per payout of this symbol,
        // so they stay aligned row by row.
        Counts.text = string.Empty;
        DotDotDot.text = string.Empty;
        Pays.text = string.Empty;
        foreach (Payout p in config.Payouts)
        {
            // Only counts below 17 are listed. A count of 16 is written as "16+" and ends its row
            // without a newline.
            if (p.Symbol == symbol && p.Count < 17)
            {
                Counts.text += p.Count.ToString();
                DotDotDot.text += "..................";

                // Credit payouts scale by the bet and the level multiplier, so amount 5, bet 100
                // and multiplier 1.5 show 750. Other rewards ignore the bet and round up, so 3 ×
                // 1.5 = 4.5 shows 5. The multiplier is SymbolLevels[symbol name] indexed by the
                // upgrade count.
                if (p.RewardType == "Credits")
                {
                    Pays.text += Util.CreditFormat(p.Amount * UserManager.Instance.User.BetAmount * config.SymbolLevels[symbol.Name][(int)UserManager.Instance.User.GetResource(config.Name + symbol.Name).Count], false, false, Util.DecimalFormat.NoDecimals);
                }
                else
                {
                    Pays.text += Util.CreditFormat(Mathf.Ceil((float)(p.Amount * config.SymbolLevels[symbol.Name][(int)UserManager.Instance.User.GetResource(config.Name + symbol.Name).Count])), false, false, Util.DecimalFormat.NoDecimals);
                }

                if (p.Count == 16)
                {
                    Counts.text += "+";
                }
                else
                {
                    DotDotDot.text += "\n";

                    Counts.text += "\n";

                    Pays.text += "\n";
                }
            }

        }
        FullyUpgraded.gameObject.SetActive(false);
        // When no upgrade is possible, the panel separates a symbol at its top level, where the
        // price section is hidden and FullyUpgraded shown, from one not yet at the top, which
        // shows NotEnough.
        if (UserManager.Instance.CanUpgradeSymbol(symbol, config, false))
        {
            UpgradeButton.gameObject.SetActive(true);
        }
        else
        {
            UpgradeButton.gameObject.SetActive(false);
            if (UserManager.Instance.User.GetResource(config.Name + symbol.Name).Count + 1 >= config.SymbolUpgradeCosts.Count)
            {
                PriceSection.SetActive(false);
                FullyUpgraded.gameObject.SetActive(true);
                NotEnough.gameObject.SetActive(false);
            }
            else
            {
                NotEnough.gameObject.SetActive(true);
                FullyUpgraded.gameObject.SetActive(false);
            }
        }
        UserManager.Instance.SetUpgradedSymbolAsset(symbol, SymbolImage, artset, config.Name);

        this.SymbolLevel.text = "Level " + (UserManager.Instance.User.GetResource(config.Name + symbol.Name).Count + 1).ToString();
        // The cost shown is the entry at the current upgrade count, so a symbol with no upgrades
        // shows the first cost.
        int upgradeCost = config.SymbolUpgradeCosts[(int)UserManager.Instance.User.GetResource(config.Name + symbol.Name).Count];
        UpgradeCost.text = upgradeCost.ToString();

    }
}

/*
 * Builds a machine's paytable dialog from a SlotConfig. Init lays out one row for each symbol that
 * has payouts, stacking the rows downward by RowSpacing and filling each row's sprite and pay
 * text. It then adds the feature tab and logs a view event. Start wires the play button to Close,
 * so a press logs a close event (only once Init has stored a config), calls the base close and
 * then raises OnPlayClicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

/// <summary>
/// A machine's info built from its config: a row per paying symbol, its art from ArtSet and its
/// pays ("3x = 50"), then the machine's feature tab. Closing it runs OnPlayClicked.
/// </summary>
public class AutoInfoPaylinesDialog : DialogView
{
    public tk2dUIItem PlayButton;
    public Transform RowContainer;
    public GameObject RowPrefab;
    public float RowSpacing = 70f;
    public Transform FeatureTabParent;

    public event Action OnPlayClicked;

    public tk2dSpriteCollectionData ArtSet { get; set; }

    private string source;
    private SlotConfig config;

    void Start()
    {
        if (PlayButton != null)
        {
            PlayButton.OnClick += Close;
        }
    }

    /// <summary>
    /// Pays are shown for a bet of the config's HelpDialogMultiplier, 10 when it has none.
    /// </summary>
    public void Init(string source, SlotConfig config, GameObject featureTabPrefab)
    {
        this.source = source;
        this.config = config;
        // Zero or a negative HelpDialogMultiplier falls back to 10, so a payout Amount of 5 shows
        // as 50 credits.
        double multiplier = config.HelpDialogMultiplier > 0 ? config.HelpDialogMultiplier : 10.0;
        int row = 0;
        if (RowPrefab != null && RowContainer != null)
        {
            foreach (Symbol symbol in config.Symbols)
            {
                // Payouts are matched to the symbol with ==. A symbol with none gets no row and
                // does not advance row, so the rows stay packed with no gaps.
                List<Payout> pays = config.Payouts.Where(p => p.Symbol == symbol).ToList();
                if (pays.Count == 0)
                {
                    continue;
                }
                GameObject line = Util.InstantiateOnParent(RowPrefab, RowContainer);
                // Row n sits n * RowSpacing below the container's origin: with the default 70, the
                // third row shown (row 2) is at y = -140.
                line.transform.localPosition = new Vector3(0f, -row * RowSpacing, 0f);
                tk2dSprite art = line.GetComponentInChildren<tk2dSprite>();
                if (art != null && ArtSet != null)
                {
                    art.SetSprite(ArtSet, symbol.ArtAsset);
                }
                tk2dTextMesh text = line.GetComponentInChildren<tk2dTextMesh>();
                if (text != null)
                {
                    // One line per payout, in Payouts order; Count 3, Amount 5 and multiplier 10
                    // give "3x = 50".
                    text.text = string.Join("\n", pays.Select(p => p.Count + "x = " + Util.CreditFormat(p.Amount * multiplier, false, false, Util.DecimalFormat.OptionalDecimals, false)).ToArray());
                    text.Commit();
                }
                row++;
            }
        }
        if (featureTabPrefab != null && FeatureTabParent != null)
        {
            Util.InstantiateOnParent(featureTabPrefab, FeatureTabParent);
        }
        StatsManager.Instance.LogEvent("autoInfoPaylinesDialogView", new Dictionary<string, object>
        {
            { "source", source },
            { "machine", config.Name }
        });
    }

    public override void Close()
    {
        if (config != null)
        {
            StatsManager.Instance.LogEvent("autoInfoPaylinesDialogClose", new Dictionary<string, object>
            {
                { "source", source },
                { "machine", config.Name }
            });
        }
        // The base close is called before OnPlayClicked, so handlers run after it.
        base.Close();
        if (OnPlayClicked != null)
        {
            OnPlayClicked();
        }
    }
}

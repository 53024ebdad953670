/*
 * Places win effects over a mega symbol, a block of symbols described by a
 * MegaSymbolDisplayMechanic. Process locates the MegaSymbolFeatureView and computes a centre reel
 * and row plus x and y offsets into a VisualPosition. SpawnVFX then loads and positions the effect
 * prefabs on that reel. Each spawned object is registered with the feature view under its point,
 * and a point that already has effects is not filled again.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Engine;
using Assets.SlotMachineLogic;

public class ShowMegaSymbolOperation : MachineViewOperation
{
    private MegaSymbolDisplayMechanic DisplayMechanic { get; set; }
    private List<SimpleTransition> TransitionInstances { get; set; }
    private int TransitionIndex { get; set; }
    private MegaSymbolFeatureView m_featureView { get; set; }


    public ShowMegaSymbolOperation(SimpleMachineView view, MegaSymbolDisplayMechanic displayMechanic) : base(view)
    {
        DisplayMechanic = displayMechanic;
        TransitionInstances = new List<SimpleTransition>();
        TransitionIndex = 0;
    }

    protected override IEnumerator Process()
    {
        if (DisplayMechanic == null)
            yield break;

        m_featureView = View.GetComponent<MegaSymbolFeatureView>(); 
        if (m_featureView == null)
        {
            yield break;
        }

        // The centre reel index is used directly as an index into View.Reels, so it must lie
        // within the reel list.
        VisualPosition visualPos = CalculateMegaSymbolPosition();
        SimpleReelView reelView = View.Reels[visualPos.reelIndex];

        SpawnVFX(reelView, visualPos);
    }

    private void SpawnVFX(SimpleReelView reelView, VisualPosition visualPos)
    {
        float width = DisplayMechanic.Shape.Width;
        float height = DisplayMechanic.Shape.Height;

        // With UseSingleVFX the effect is sized as a single symbol: height becomes 1, and only
        // height is passed on as the size.
        if (DisplayMechanic.UseSingleVFX)
        {
            width = height = 1;
        }
        Point spinPoint = new Point(visualPos.reelIndex, visualPos.symbolIndex);

        // Points outside the configured reel count or visible rows spawn nothing, as do points
        // already listed in MegaSymbolVFXPoints.
        if (spinPoint.X < View.Machine.Config.ReelCount && spinPoint.Y < View.Machine.Config.VisibleSymbolsPerReel)
        {
            if (!m_featureView.MegaSymbolVFXPoints.Contains(spinPoint))
            {
                // The asset name strips "symbol_" from the art asset, so an art asset
                // "symbol_wolf" loads "VFX_Win_wolf".
                string assetURI = "VFX_Win_" + DisplayMechanic.Symbol.ArtAsset.Replace("symbol_", string.Empty);
                GameObject megaSymbolPrefab = SpawnAsset(spinPoint, height, visualPos, assetURI);
                m_featureView.AddVFX(megaSymbolPrefab, spinPoint);

                // Art assets whose name contains "high", in any case, get only the symbol effect.
                // Others also get a background and a frame, with z offsets of 11 and 11.5 against
                // the default 12 and a 0.05 scale increase.
                if (!DisplayMechanic.Symbol.ArtAsset.ToLower().Contains("high"))
                {
                    GameObject backgroundPrefab = SpawnAsset(spinPoint, height, visualPos, "VFX_Win_BG", 11f, 0.05f);
                    m_featureView.AddVFX(backgroundPrefab, spinPoint);
                    GameObject framePrefab = SpawnAsset(spinPoint, height, visualPos, "VFX_Win_BGFrame", 11.5f, 0.05f);
                    m_featureView.AddVFX(framePrefab, spinPoint);
                }
            }
        }
    }

    //spawns a specific asset
    private GameObject SpawnAsset(Point symbolPosition, float size, VisualPosition visualPos, string asset, float zMod = 12f, float scaleMod = 0f)
    {
        // The prefab is loaded from the machine's animations folder: machine name, "/Resources/",
        // machine name plus "Animations/", then the asset name. It is parented to the reel at
        // symbolPosition.X.
        SimpleReelView reelView = View.Reels[symbolPosition.X];
        float visibleStopPosition = reelView.GetVisibleStopPosition(symbolPosition.Y);
        string machineName = View.Root.MachineName;

        string assetPath = machineName + "/Resources/" + machineName + "Animations/" + asset;

        
        GameObject animationPrefab = View.LoadAsset<GameObject>(assetPath);
        GameObject animationInstance = Util.InstantiateOnParent(animationPrefab, reelView.transform);

        // Put it above the symbols it's covering, which we need to update after spawning since establishsymbolsortorder would be earlier
        foreach (Renderer renderer in animationInstance.GetComponentsInChildren<Renderer>())
        {
            renderer.sortingOrder = View.WinningSymbolSortOrderOverride;
        }

        Vector3 localpos = animationInstance.transform.localPosition;
        localpos.x = visualPos.xModifier;
        // The position is local to the reel. x is the even-width offset; y is the visible stop
        // position of the row minus 3.5 and the even-height offset; z is the reel's own local z
        // minus zMod.
        localpos.y = visibleStopPosition - 3.5f - visualPos.yModifier;
        localpos.z = reelView.transform.localPosition.z - zMod;
        animationInstance.transform.localPosition = localpos;

        // Both axes scale by size and then add scaleMod, so a prefab scale of 1 with size 3 and
        // scaleMod 0.05 becomes 3.05. The z scale is set to 0.
        animationInstance.transform.localScale = new Vector3(animationInstance.transform.localScale.x * size + scaleMod,
            animationInstance.transform.localScale.y * size + scaleMod, 0);

        // With the ForceStaticSymbols experiment on, the spawned animation is made static.
        if (animationInstance != null && UserManager.Instance.GetExperiment("ForceStaticSymbols") > 0)
        {
            SymbolAnimation symAnim = animationInstance.GetComponent<SymbolAnimation>();
            if (symAnim != null)
                symAnim.MakeStatic(true);
        }

        // With automatic payline generation, the object is also passed to
        // PutGameObjectInSymbolSortOrder after the sorting override above.
        if (View.AutomaticPaylineGeneration)
        {
            View.PutGameObjectInSymbolSortOrder(animationInstance);
        }

        return animationInstance;
    }

    private VisualPosition CalculateMegaSymbolPosition()
    {
        VisualPosition visualPosition = new VisualPosition();

        visualPosition.reelIndex = (int)GetCenterReel();
        visualPosition.xModifier = CalculateXPos(visualPosition.reelIndex);


        visualPosition.symbolIndex = (int)GetCenterSymbol();
        visualPosition.yModifier = CalculateYPos(visualPosition.symbolIndex);

        return visualPosition;
    }

    /// <summary>
    /// Halves the width minus one and adds the first point's X. Width 3 gives 1, and width 5 gives
    /// 2 because even halves stay. Width 4 gives 1.5, which is floored to 1, and width 2 gives 0.5,
    /// which is floored to 0. CalculateMegaSymbolPosition casts the result to int.
    /// </summary>
    public float GetCenterReel()
    {
        float reelCenter = ((DisplayMechanic.Shape.Width - 1) / 2f);
        if (reelCenter % 2 != 0)
        {
            reelCenter = (float)Math.Floor(reelCenter % 2);
        }

        reelCenter += DisplayMechanic.Points[0].X;
        return reelCenter;
    }
    /// <summary>
    /// Odd widths sit on a centre reel and need no shift; even widths are shifted 3.5 units in x.
    /// </summary>
    public float CalculateXPos(int reelIndex)
    {
        float xModifier = (DisplayMechanic.Shape.Width % 2 != 0) ? 0 : 3.5f;
        return xModifier;
    }
    /// <summary>
    /// Computes the row the same way as GetCenterReel, offset by the first point's Y.
    /// </summary>
    public float GetCenterSymbol()
    {
        float symbolCenter = ((DisplayMechanic.Shape.Width - 1) / 2f);
        if (symbolCenter % 2 != 0)
        {
            symbolCenter = (float)Math.Floor(symbolCenter % 2);
        }

        symbolCenter += DisplayMechanic.Points[0].Y;
        return symbolCenter;
    }

    /// <summary>
    /// Even heights get a 2.5 unit offset, which SpawnAsset subtracts from y; odd heights get none.
    /// </summary>
    public float CalculateYPos(int symbolIndex)
    {
        float yModifier = (DisplayMechanic.Shape.Height % 2 != 0) ? 0 : 2.5f;
        return yModifier;
    }


}

/*
 * Plays a wild burst in two stages for each seed point of the display mechanic. First it clones
 * the feature view's BurstTransition onto the seed's reel at the height of that symbol row and
 * triggers it. Then it stamps win VFX over the mechanic's shape, anchored at the seed. With a
 * positive SpawnInterval the seeds are staggered by that interval; otherwise each seed's
 * transition must finish before its VFX spawn and the next seed starts. VFX are registered with
 * the feature view, which later seeds consult to avoid duplicates. If the mechanic, the feature
 * view or the transition is missing, the coroutine ends early.
 */
using System.Collections;
using System.Collections.Generic;
using Engine;
using UnityEngine;

public class ShowWildBurstOperation : MachineViewOperation
{
  private WildBurstDisplayMechanic DisplayMechanic { get; set; }
  private List<SimpleTransition> TransitionInstances { get; set; }
  private int TransitionIndex { get; set; }
  private WildBurstFeatureView m_featureView { get; set; }

  public ShowWildBurstOperation(SimpleMachineView view, WildBurstDisplayMechanic displayMechanic)
    : base(view)
  {
    DisplayMechanic = displayMechanic;
    TransitionInstances = new List<SimpleTransition>();
    TransitionIndex = 0;
  }

  protected override IEnumerator Process()
  {
    if (DisplayMechanic == null)
    {
      yield break;
    }

    m_featureView = View.GetComponent<WildBurstFeatureView>();

    if (m_featureView == null)
    {
      yield break;
    }

    SimpleTransition transition = m_featureView.BurstTransition;

    if (transition == null)
    {
      yield break;
    }

    // Instantiate the seed transition on each relevant reel
    foreach (Point seedPoint in DisplayMechanic.Points)
    {
      // A seed's X selects the reel and its Y the visible row.
      SimpleReelView reelView = View.Reels[seedPoint.X];
      SimpleTransition transitionInstance = Object.Instantiate(transition);
      transitionInstance.gameObject.SetActive(true);
      transitionInstance.gameObject.transform.parent = reelView.transform;
      transitionInstance.gameObject.transform.localPosition = Vector3.zero;

      Vector3 animationPosition = transitionInstance.gameObject.transform.localPosition;
      // Only y is moved to the symbol row; x and z stay at the reel's origin.
      animationPosition.y = reelView.GetVisibleStopPosition(seedPoint.Y);
      transitionInstance.gameObject.transform.localPosition = animationPosition;

      TransitionInstances.Add(transitionInstance);

      bool finishedAnimation = false;
      // The callback destroys the clone at TransitionIndex, not necessarily its own, so clones are
      // removed in the order they were spawned, one per completion.
      transitionInstance.OnComplete = () =>
      {
        finishedAnimation = true;
        SimpleTransition burstTransition = TransitionInstances[TransitionIndex];
        if (burstTransition != null)
        {
          Object.Destroy(burstTransition.gameObject);
          TransitionIndex++;
        }
      };

      transitionInstance.Trigger(useSwapAsset: false);

      // This is to have some variation on the spawning of each seed transition
      if (m_featureView.SpawnInterval > 0)
      {
        // With a spawn interval the transition is not awaited, so VFX can appear while the burst
        // still plays.
        yield return new WaitForSeconds(m_featureView.SpawnInterval);
      }
      else
      {
        // Polls each frame until this seed's transition completes.
        while (!finishedAnimation)
        {
          yield return null;
        }
      }

      // Spawn all VFX for the seed transition
      SpawnWildVFX(reelView, seedPoint);
    }
  }
  
  private void SpawnWildVFX(SimpleReelView reelView, Point seedPoint)
  {
    // The asset path is the machine name followed by "Animations/VFX_Win_" and the wild's art
    // asset with "symbol_" removed; for example, "symbol_wild" becomes
    // "...Animations/VFX_Win_wild".
    string wildVFXAssetPath = View.Root.MachineName + "Animations/VFX_Win_" + DisplayMechanic.WildSymbol.ArtAsset.Replace("symbol_", string.Empty);
    GameObject wildVFXAsset = View.LoadAsset<GameObject>(wildVFXAssetPath);

    // Calculate a relevant reel position by using the visible symbol position
    int shapeWidth = DisplayMechanic.Shape.Width;
    int shapeHeight = DisplayMechanic.Shape.Height;
    // Single-VFX mode stamps only the shape's top-left cell at the seed.
    if (DisplayMechanic.UseSingleVFX)
    {
      shapeWidth = 1;
      shapeHeight = 1;
    }

    for (int i = 0; i < shapeHeight; i++)
    {
      for (int j = 0; j < shapeWidth; j++)
      {
        // Offsets the shape from the seed; seed (2,1) with a 3x3 shape covers reels 2 to 4 and
        // rows 1 to 3, and any cell past the last reel or visible row is skipped.
        var stampPoint = new Point(j + seedPoint.X, i + seedPoint.Y);
        if (DisplayMechanic.Shape.Grid[j, i] && 
            stampPoint.X < View.Machine.Config.ReelCount // Do not render VFX on any outside row
            && stampPoint.Y < View.Machine.Config.VisibleSymbolsPerReel
            && !m_featureView.WildBurstVFXPoints.Contains(stampPoint) // Don't render VFX that already exist
            )
        {
          reelView = View.Reels[stampPoint.X];
          float yPosition = reelView.GetVisibleStopPosition(stampPoint.Y);

          // Instantiate stamp vfx with calculated relevant reel position
          GameObject wildVFXInstance = Util.InstantiateOnParent(wildVFXAsset, reelView.transform);
          foreach (Renderer renderer in wildVFXInstance.GetComponentsInChildren<Renderer>())
          {
            // Uses the view's winning-symbol sort order so the VFX draw with the winning symbols.
            renderer.sortingOrder = View.WinningSymbolSortOrderOverride;
          }
          Vector3 vfxLocalPos = wildVFXInstance.transform.localPosition;
          vfxLocalPos.x = 0;
          vfxLocalPos.y = yPosition;
          // Sits 3 units below the reel's own local z.
          vfxLocalPos.z = reelView.transform.localPosition.z - 3f;
          wildVFXInstance.transform.localPosition = vfxLocalPos;

          if (wildVFXInstance != null)
          {
            // When static symbols are forced, show only the static version
            if (UserManager.Instance.GetExperiment("ForceStaticSymbols") > 0)
            {
              SymbolAnimation symbolAnim = wildVFXInstance.GetComponent<SymbolAnimation>();

              if (symbolAnim != null)
              {
                symbolAnim.MakeStatic(onlyStatic: true, updateLeaderboardLogic: true);
              }
            }
          }

          // Put the VFX in the right ChildSortOrder
          // Wins animations should be displayed on top of everything
          if (View.AutomaticPaylineGeneration)
          {
            View.PutGameObjectInSymbolSortOrder(wildVFXInstance);
          }

          // Recording the point makes later seeds whose shapes overlap skip this cell.
          m_featureView.AddVFX(wildVFXInstance, stampPoint);
        }
      }
    }
  }
}

/*
 * Runs a free-spin feature in which "FGCatPlus1" symbols landing along a fixed path of reels add
 * respins and are then locked. As each reel stops, only the reel at the current step of
 * reelPositionChecks is inspected. Each plus-one symbol found there raises the respin count, moves
 * to the next step and is remembered. Remembered symbols are switched to "FGLOCKEDCAT" while reels
 * rotate and again once the spin's stop queue is built, and one more box is revealed per new
 * respin. Enabling the component resets the counts, turns locked symbols back into the plus-one
 * symbol and plays the boxes' intro fade.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine;
using System.Linq;
using Holoville.HOTween;

public class TalvirioCatFreespinHandler : MonoBehaviour {
    public SimpleMachineView AttachedMachine;
    public tk2dTextMesh FirstRespinNum;
    public tk2dTextMesh SecondRespinNum;
    public tk2dTextMesh LockedReelsNum;
    public List<GameObject> Boxes;

    /// <summary>
    /// The reels are checked strictly in this order, by their index. Only the reel at reelCheck can
    /// advance progress.
    /// </summary>
    private int[] reelPositionChecks = new int[]{3,4,5,6,10,14,18,17,16,15,11,7};
    /// <summary>
    /// Index of the next path step that can advance. Once it reaches the array length (twelve
    /// steps), no reel is checked.
    /// </summary>
    private int reelCheck = 0;
    /// <summary>
    /// Starts at 1, so the locked-reels text, respinCount-1, equals the number of plus-one symbols
    /// caught.
    /// </summary>
    private int respinCount = 1;
    /// <summary>
    /// Boxes below this index are already showing; box 0 is shown by the intro.
    /// </summary>
    private int shownBoxCount = 1;
    private List<int> IndividualReelHeights;
    private List<SimpleSymbol> LockedWildSymbols;
    private Symbol RespinSymbol;
    private Symbol LockedSymbol;

    // Use this for initialization
    void Awake()
    {
        AttachedMachine.OnSpinStartReceiver += OnSpinStart;
        foreach (SimpleReelView reel in AttachedMachine.Reels)
        {
            reel.OnReelStopped += OnReelStopped;
            reel.OnSymbolRotation += OnReelSymbolRotation;
        }
        AttachedMachine.OnBuildSpinAndStopQueueCompleteReceiver += OnSpinStopped;
        LockedWildSymbols = new List<SimpleSymbol>();
    }

    void OnEnable()
    {
        ResetValues();
        PlayIntroAnimations();
    }

    /// <summary>
    /// Looks both symbols up by name in the machine config on first need and caches them. If a name
    /// isn't found, that field stays null and the lookup runs again on every call.
    /// </summary>
    private void SetSwapSymbols()
    {
        if (RespinSymbol == null || LockedSymbol == null)
        {
            foreach (Symbol s in AttachedMachine.Machine.Config.Symbols)
            {
                if (s.Name == "FGCatPlus1")
                {
                    RespinSymbol = s;
                }
                if (s.Name == "FGLOCKEDCAT")
                {
                    LockedSymbol = s;
                }
            }
        }
    }

    private void ResetValues()
    {
        reelCheck = 0;
        respinCount = 1;
        shownBoxCount = 1;
        // Locked symbols are turned back into the plus-one symbol before the list is cleared, so a
        // new session starts with no locked cats on the reels.
        foreach(SimpleSymbol sym in LockedWildSymbols)
        {
            sym.WeightedSymbol = new WeightedSymbol { Symbol = RespinSymbol };
        }
        LockedWildSymbols.Clear();

        foreach (GameObject box in Boxes)
        {
            box.SetActive(false);
        }

        FirstRespinNum.text = respinCount.ToString();
        LockedReelsNum.text = (respinCount-1).ToString();
        SecondRespinNum.text = respinCount.ToString();
    }

    /// <summary>
    /// All boxes fade in over 0.15 s each, staggered by 0.08 s. After 0.2 s more they fade out over
    /// 0.75 s with the same stagger, then box 0 alone fades back in. Example with 12 boxes:
    /// fade-ins start between 0 and 0.88 s, fade-outs between 1.16 and 2.04 s, and box 0 returns at
    /// 2.32 s.
    /// </summary>
    private void PlayIntroAnimations()
    {
        float delay = 0.0f;
        Sequence seq = new Sequence();

        foreach (GameObject box in Boxes)
        {
            box.SetActive(true);
            box.GetComponent<tk2dSprite>().color = new Color(1,1,1,0);
            seq.Insert(delay, HOTween.To(box.GetComponent<tk2dSprite>(), 0.15f, new TweenParms().Prop("color", Color.white).Ease(EaseType.Linear)));
            delay += 0.08f;
        }

        delay += 0.2f;
        
        foreach (GameObject box in Boxes)
        {
            seq.Insert(delay, HOTween.To(box.GetComponent<tk2dSprite>(), 0.75f, new TweenParms().Prop("color", new Color(1,1,1,0)).Ease(EaseType.Linear)));
            delay += 0.08f;
        }

        delay += 0.2f;
        seq.Insert(delay, HOTween.To(Boxes[0].GetComponent<tk2dSprite>(), 0.15f, new TweenParms().Prop("color", Color.white).Ease(EaseType.Linear)));

        seq.Play();
    }

    /// <summary>
    /// Shows each box not yet shown up to the current respin count, sliding in from the previous box. It only runs
    /// for counts from 2 up to the number of boxes.
    /// </summary>
    private void AnimationNextBox()
    {
        if(respinCount > 1 && respinCount <= Boxes.Count)
        {
            // Example: with shownBoxCount 1 and respinCount 3, boxes 1 and 2 appear and
            // shownBoxCount becomes 3.
            for (int i = shownBoxCount; i < respinCount; i++)
            {
                Boxes[i].GetComponent<tk2dSprite>().color = new Color(1,1,1,1);
                // HOTween.From slides each new box from the previous box's position to its own.
                HOTween.From(Boxes[i].transform, 0.5f, new TweenParms().Prop("localPosition", Boxes[i-1].transform.localPosition).Ease(EaseType.Linear));
            }
            shownBoxCount = Mathf.Max(shownBoxCount, respinCount);
        }
    }

    public void OnSpinStart(Spin spin)
    {
        // The config holds reel heights as a comma-separated string; int.Parse throws if an entry
        // isn't a number.
        List<string> lines = AttachedMachine.Machine.Config.IndividualReelHeights.Split(',').ToList();
        IndividualReelHeights = lines.Select(int.Parse).ToList();

        FirstRespinNum.text = respinCount.ToString();
        LockedReelsNum.text = (respinCount-1).ToString();
    }

    public void OnReelStopped(SimpleReelView reel)
    {
        // Reels can stop in any order, but progress happens only when the stopped reel's index
        // matches the current step. At step 0 only reel 3 counts; after one catch, only reel 4.
        if (reelCheck < reelPositionChecks.Length && AttachedMachine.Reels.IndexOf(reel) == reelPositionChecks[reelCheck])
        {
            foreach (SimpleSymbol symbol in AttachedMachine.GetStoppedSymbols(reel))
            {
                // Every matching symbol advances the step. So two plus-one symbols on one reel add
                // two respins, and the next path reel's step is passed over without being checked.
                if (symbol.Symbol.Name == "FGCatPlus1")
                {
                    respinCount++;
                    SecondRespinNum.text = respinCount.ToString();
                    reelCheck++;
                    LockedWildSymbols.Add(symbol);
                }
            }
        }
    }

    public void OnReelSymbolRotation(SimpleReelView reel, SimpleSymbol sym)
    {
        SetSwapSymbols();

        // Runs on each symbol rotation, so a remembered symbol view keeps showing the locked cat
        // while its reel moves.
        if (LockedWildSymbols.Contains(sym))
        {
            if (sym.WeightedSymbol.Symbol != LockedSymbol)
            {
                sym.WeightedSymbol = new WeightedSymbol { Symbol = LockedSymbol };
            }
        }
    }

    public void OnSpinStopped(Spin spin)
    {
        // Each remembered symbol is locked here before the next box is revealed.
        SetSwapSymbols();

        foreach (SimpleSymbol sym in LockedWildSymbols)
        {
            if (sym.WeightedSymbol.Symbol != LockedSymbol)
            {
                sym.WeightedSymbol = new WeightedSymbol { Symbol = LockedSymbol };
            }
        }

        AnimationNextBox();
    }
}

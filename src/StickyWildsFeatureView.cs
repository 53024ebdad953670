/*
 * Places and tracks sticky wild graphics on reels from the user's active sticky and melting buffs,
 * and can overlay reels whose strip is entirely wild. Start hooks each reel's spin movement. Init
 * must be called before each spin to hook reel reset and reel stop, and those handlers unhook
 * themselves after one call per reel. On a stop, buffs on that reel create prefabs; on a reset,
 * melting buffs swap each prefab for the current turn's image or queue it for removal. Queued
 * prefabs keep scrolling with their reel, move to a second queue at the next stop, and are
 * destroyed at the following reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Engine;

public class StickyWildsFeatureView : MonoBehaviour
{
    /// <summary>
    /// Instantiated over a reel whose strip is all wilds, when the machine's clear pattern is
    /// ReelCover.
    /// </summary>
    public GameObject StickyWildReelOverlay;
    public GameObject StickyWildSymbol;
    /// <summary>
    /// Images for later turns of a melting buff; the list length caps how many turns change the
    /// image.
    /// </summary>
    public List<GameObject> MoreStickyWildSymbols;
    public GameObject StickyWildSymbolWonus;

    /// <summary>
    /// Depth used only by reel-cover overlays; sticky prefabs are placed at z -1.
    /// </summary>
    public float WildZCoord = -5.0f;

    SimpleMachineView MachineView { get; set; }

    List<GameObject> StickyWildOverlayGraphics { get; set; }

    /// <summary>
    /// Live sticky prefabs, one per reel and row pair, as kept by CreatePrefabAt and
    /// UpdatePrefabAt.
    /// </summary>
    List<StickyWildSymbolData> StickyWildSymbols { get; set; }

    /// <summary>
    /// Reels covered by an overlay; sticky prefabs are not placed on these.
    /// </summary>
    List<int> ReelIndexesToOverlay { get; set; }

    int ReelIndexToOverlay { get; set; }

    /// <summary>
    /// No longer tracked but still visible, scrolled by OnReelSpin until the next reel stop.
    /// </summary>
    List<StickyWildSymbolData> PrefabsToRemoveSoon { get; set; }

    /// <summary>
    /// Awaiting destruction at the next reel reset.
    /// </summary>
    List<StickyWildSymbolData> PrefabsToRemoveNow { get; set; }

    void Start()
    {
        MachineView = GetComponent<SimpleMachineView>();

        StickyWildSymbols = new List<StickyWildSymbolData>();
        StickyWildOverlayGraphics = new List<GameObject>();
        ReelIndexesToOverlay = new List<int>();
        PrefabsToRemoveSoon = new List<StickyWildSymbolData>();
        PrefabsToRemoveNow = new List<StickyWildSymbolData>();
        // The lists already exist if setup returns early below.
        if (MachineView == null)
        {
            Debug.LogError("Failed to initialize Sticky Wilds Mechanic because the machine view couldnt be found");
            return;
        }

        // A ReelCover machine with no overlay prefab returns before hooking OnReelSpin.
        if (MachineView.Machine.Config.StickyClearPattern == "ReelCover")
        {
            if (StickyWildReelOverlay != null)
            {
                this.ApplyReelCoverBeforeSpin();
            }
            else
            {
                Debug.LogError("ReelCover stickyPattern is specified but StickyWildReelOverlay is not linked in machine prefab");
                return;
            }
        }

        for (int i = 0; i < MachineView.Reels.Count; ++i)
        {
            SimpleReelView reelView = MachineView.Reels[i];
            reelView.OnReelSpin += OnReelSpin;
        }
    }

    /// <summary>
    /// Must be repeated before each spin, since OnReelReset and OnReelStopped unsubscribe from
    /// their reel after one call.
    /// </summary>
    public void Init()
    {
        for (int i = 0; i < MachineView.Reels.Count; ++i)
        {
            MachineView.Reels[i].OnReelReset += this.OnReelReset;
            MachineView.Reels[i].OnReelStopped += this.OnReelStopped;
        }
    }

    void ApplyReelCoverBeforeSpin()
    {
        if (MachineView.Machine.Config.StickyClearPattern == "ReelCover")
        {
            for (int reelIndex = 0; reelIndex < MachineView.Reels.Count; reelIndex++)
            {
                int numWildSymbols = 0;
                List<WeightedSymbol> reelSymbols = MachineView.Reels[reelIndex].ReelSymbols;
                for (int symbolIndex = 0; symbolIndex < reelSymbols.Count; symbolIndex++) {
                    if (reelSymbols[symbolIndex].Symbol.IsWild()) {
                        numWildSymbols++;
                    }
                }
                // A reel qualifies only if every strip entry is wild; a reel with no entries also
                // qualifies, because 0 equals 0.
                if (numWildSymbols == reelSymbols.Count) {
                    //full reel of wilds would melt and be overlayed
                    ReelIndexesToOverlay.Add(reelIndex);
                    var wildOverlayGraphic = Util.InstantiateOnParent(StickyWildReelOverlay, MachineView.Reels[reelIndex].SymbolHolder.transform);
                    wildOverlayGraphic.transform.localPosition = new Vector3(0, 0, this.WildZCoord);
                    StickyWildOverlayGraphics.Add(wildOverlayGraphic);
                }
            }
        }
    }

    public void OnReelReset(SimpleReelView reel)
    {
        var view = MachineView.Reels.IndexOf(reel);
        MachineView.Reels[view].OnReelReset -= this.OnReelReset;

        //Destroy prefabs from previous spins since the true animation has started now
        ClearRemovedPrefabs();

        foreach (Buff buff in UserManager.Instance.User.BuffManager.ActiveBuffs)
        {
            // The type must match exactly, so subclasses of MeltingStickySymbolBuff are skipped
            // here.
            if (buff.GetType() == typeof(MeltingStickySymbolBuff))
            {                
                MeltingStickySymbolBuff meltingSymbolBuff = (MeltingStickySymbolBuff)buff;

                if (meltingSymbolBuff.TurnsRemaining > 0)
                {
                    // Turns are counted from 0. With 4 total turns and 3 remaining, currSpin is 1
                    // and the first MoreStickyWildSymbols image is used.
                    int currSpin = meltingSymbolBuff.TotalTurns - meltingSymbolBuff.TurnsRemaining;
                    SimpleSymbol symbol = reel.GetSymbolAtIndex(meltingSymbolBuff.Y);

                    // Wonus rows keep a single prefab and are replaced only if the tracked type
                    // differs; other rows change image each turn.
                    if (symbol.Symbol.StickyWildReplacement == "Wonus")
                    {
                        this.CreatePrefabAt(StickyWildSymbolWonus, meltingSymbolBuff.X, meltingSymbolBuff.Y, reel);
                    }
                    else
                    {
                        this.UpdatePrefabAt(StickyWildSymbol, reel, meltingSymbolBuff.X, meltingSymbolBuff.Y, currSpin);
                    }
                } else
                {
                    // The buff has expired, so the prefab is queued rather than destroyed and
                    // stays visible while the reel spins away.
                    this.RemovePrefabAt(reel, meltingSymbolBuff.X, meltingSymbolBuff.Y);
                }
            }
        }

    }

    public void OnReelStopped(SimpleReelView reel)
    {
        var view = MachineView.Reels.IndexOf(reel);
        MachineView.Reels[view].OnReelStopped -= this.OnReelStopped;
        if (this.StickyWildSymbol != null)
        {
            foreach (Buff buff in UserManager.Instance.User.BuffManager.ActiveBuffs)
            {
                // Both sticky and melting buffs place graphics here, each matched by its exact
                // type.
                if (buff.GetType() == typeof(StickySymbolBuff) || buff.GetType() == typeof(MeltingStickySymbolBuff))
                {
                    StickySymbolBuff stickySymBuff = (StickySymbolBuff)buff;

                    int x = stickySymBuff.X;
                    int y = stickySymBuff.Y;

                    // A melting buff that is not limited to one symbol is drawn at row 0 of its
                    // reel.
                    if(buff.GetType() == typeof(MeltingStickySymbolBuff) && !(buff as MeltingStickySymbolBuff).SingleSymbol)
                    {
                        y = 0;
                    }

                    // Only buffs on the reel that just stopped are placed during this call.
                    if (view == stickySymBuff.X)
                    {
                        //ignore if there is a reelcover animation on the reel
                        if (ReelIndexesToOverlay.Contains(view) == true)
                        {
                            continue;
                        }

                        //place the prefab graphic
                        SimpleSymbol symbol = reel.GetSymbolAtIndex(y);
                        if (symbol.Symbol.StickyWildReplacement == "Wonus")
                        {
                            this.CreatePrefabAt(this.StickyWildSymbolWonus, x, y, reel);
                        }
                        else
                        {
                            this.CreatePrefabAt(this.StickyWildSymbol, x, y, reel);
                        }
                    }
                }
            }
        }
        else
        {
            throw new Exception("StickyWildSymbol is not linked in machineprefab");
        }
        
        //Move prefabs to remove, there will be destroyed on the next spin since we have only looped our game once to potentially load a new one of these
        foreach(StickyWildSymbolData symbol in PrefabsToRemoveSoon)
        {
            // Every reel's stop moves the whole queue, so the first stop in a spin does the
            // transfer.
            PrefabsToRemoveNow.Add(symbol);
        }
        PrefabsToRemoveSoon.Clear();
    }

    /// <summary>
    /// Move graphics based on how reel happens to spin if player is lucky and sticky is on the same reel
    /// </summary>
    void OnReelSpin(SimpleReelView reel, float velocity)
    {
        int reelIndex = MachineView.Reels.IndexOf(reel);

        // Only queued prefabs move, by the reel's per-call velocity, so they leave with the
        // spinning strip while live sticky prefabs stay in place.
        foreach (StickyWildSymbolData symbol in this.PrefabsToRemoveSoon)
        {
            if (symbol.X == reelIndex)
            {
                Vector3 symPosition = symbol.GO.transform.localPosition;
                symPosition.y -= velocity;
                symbol.GO.transform.localPosition = symPosition;
            }
        }
    }

    /// <summary>
    /// Keeps one prefab per reel and row. An entry made from the same prefab is left alone;
    /// otherwise a new one is placed at the symbol's row height, and the old one, if any, is
    /// destroyed.
    /// </summary>
    void CreatePrefabAt (GameObject stickySymbol, int x, int y, SimpleReelView reel)
    {
        StickyWildSymbolData existingData = StickyWildSymbols.FirstOrDefault(p => p.X == x && p.Y == y);
        if (existingData == null || existingData.CurrentStickyWildSymbolType != stickySymbol)
        {
            GameObject wildSymbol = Util.InstantiateOnParent(stickySymbol, MachineView.Reels[x].SymbolHolder.transform);
            SimpleSymbol symbol = reel.GetSymbolAtIndex(y);
            wildSymbol.transform.localPosition = new Vector3(0, symbol.transform.localPosition.y, -1);

            StickyWildSymbolData newData = new StickyWildSymbolData();
            newData.GO = wildSymbol;
            newData.X = x;
            newData.Y = y;
            newData.CurrentStickyWildSymbolType = stickySymbol;
            StickyWildSymbols.Add(newData);

            if (existingData != null)
            {
                StickyWildSymbols.Remove(existingData);
                Destroy(existingData.GO);
            }
        }
    }

    /// <summary>
    /// Swaps the tracked prefab at (x, y) for the image of turn index and keeps its position. It
    /// does nothing if nothing is tracked there, if the reel is not x, or if index exceeds the
    /// image count.
    /// </summary>
    void UpdatePrefabAt(GameObject stickySymbol, SimpleReelView reel, int x, int y, int index)
    {
        // For example, with 3 images, index 3 uses the third image and index 4 leaves the prefab
        // unchanged.
        if (MoreStickyWildSymbols == null || MoreStickyWildSymbols.Count < index)
        {
            return;
        }

        int reelIndex = MachineView.Reels.IndexOf(reel);
        if (x != reelIndex)
        {
            return;
        }

        StickyWildSymbolData existingData = StickyWildSymbols.FirstOrDefault(p => p.X == x && p.Y == y);

        if (existingData != null)
        {
            GameObject symbol = this.StickyWildSymbol;
            if (index > 0)
            {
                symbol = this.MoreStickyWildSymbols[index - 1]; //0 index is the 2nd sticky spin so subtract by 1
            }

            //destroy + create new prefab but with the next version image
            GameObject wildSymbol = Util.InstantiateOnParent(symbol, MachineView.Reels[x].SymbolHolder.transform);
            wildSymbol.transform.localPosition = new Vector3(existingData.GO.transform.localPosition.x, existingData.GO.transform.localPosition.y, -1f);
    
            StickyWildSymbolData newData = new StickyWildSymbolData();
            newData.GO = wildSymbol;
            newData.X = x;
            newData.Y = y;
            newData.CurrentStickyWildSymbolType = stickySymbol;
            StickyWildSymbols.Add(newData);

            StickyWildSymbols.Remove(existingData);
            Destroy(existingData.GO);
        }
    }

    /// <summary>
    /// Acts only when reel is reel x and a prefab is tracked at (x, y).
    /// </summary>
    void RemovePrefabAt(SimpleReelView reel, int x, int y)
    {
        int reelIndex = MachineView.Reels.IndexOf(reel);
        if (x == reelIndex)
        {
            StickyWildSymbolData existingData = StickyWildSymbols.FirstOrDefault(p => p.X == x && p.Y == y);
            if (existingData != null)
            {
                StickyWildSymbols.Remove(existingData);
                this.PrefabsToRemoveSoon.Add(existingData);
            }
        }
    }

    void ClearRemovedPrefabs()
    {        
        //Destroy prefabs from previous spin
        foreach (StickyWildSymbolData symbol in this.PrefabsToRemoveNow)
        {
            GameObject wildSymbol = symbol.GO;
            Destroy(wildSymbol);
        }
        PrefabsToRemoveNow.Clear();
    }

    /// <summary>
    /// Destroys every tracked and queued prefab, then clears this machine's buffs for its bet
    /// resource; the null checks allow a call before Start.
    /// </summary>
    public void ClearStickyWilds()
    {
        if (StickyWildSymbols != null)
        {
            for (int i = 0, length = StickyWildSymbols.Count; i < length; ++i)
            {
                GameObject wildSymbol = StickyWildSymbols[i].GO;
                Destroy(wildSymbol);        
            }
            StickyWildSymbols.Clear();
            StickyWildOverlayGraphics.Clear();
            UserManager.Instance.User.BuffManager.ClearBuffs(MachineView.Machine.Config.Name, this.MachineView.Machine.Config.BetResource);
        }

        if (PrefabsToRemoveSoon != null)
        {
            for (int i = 0, length = PrefabsToRemoveSoon.Count; i < length; ++i)
            {
                GameObject wildSymbol = PrefabsToRemoveSoon[i].GO;
                Destroy(wildSymbol);
            }
            PrefabsToRemoveSoon.Clear();
        }

        if (PrefabsToRemoveNow != null)
        {
            for (int i = 0, length = PrefabsToRemoveNow.Count; i < length; ++i)
            {
                GameObject wildSymbol = PrefabsToRemoveNow[i].GO;
                Destroy(wildSymbol);
            }
            PrefabsToRemoveNow.Clear();
        }
    }

    /// <summary>
    /// One placed sticky graphic: its instance, reel, row and the prefab it was made from.
    /// </summary>
    [Serializable]
    public class StickyWildSymbolData
    {
        public GameObject GO;
        public int X;
        public int Y;
        public GameObject CurrentStickyWildSymbolType;
    }
}

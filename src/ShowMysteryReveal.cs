/*
 * Plays a mystery-symbol reveal after a spin. For each reel whose landed centre symbol differs
 * from the result's actual symbol, it lays a temporary reel over the real one, spins it through
 * the mystery substitutes, and stops it on the actual symbol. It then swaps back to the real reel
 * showing that symbol, with a win effect. Process handles reels one at a time in a coroutine. Skip
 * sets Skipping, so Process passes over the remaining reels, and resolves every reel at once.
 * MysteryReel holds the current temporary reel so OnReelStopped can destroy it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ShowMysteryReveal : MachineViewOperation
{
    private SimpleReelView MysteryReel;
    /// <summary>
    /// Set only by OnSkipReels and checked after each wait in Process, so the loop runs out without
    /// starting new reveals.
    /// </summary>
    private bool Skipping;

    public ShowMysteryReveal(SimpleMachineView view, Engine.Spin lastSpin)
        : base(view)
    {
        Skippable = true;
        SkipBlock = true;
        AutoComplete = true;

        LastSpin = lastSpin;
    }

    private Engine.Spin LastSpin { get; set; }

    protected override IEnumerator Process()
    {
        // Without a spin there is nothing to reveal, so the operation completes immediately.
        if (LastSpin == null)
        {
            Complete();
            yield break;
        }

        var config = Config as Engine.SingleLineSlotConfig;
        var results = LastSpin.Result.FinalPositions;
        var actualSymbols = LastSpin.Result.MysteryReveal.ActualResults;

        // With three visible symbols per reel this gives 1, the middle row.
        int centerLine = config.VisibleSymbolsPerReel / 2;

        yield return new WaitForSeconds(0.5f);

        for (int reelIndex = 0; reelIndex < config.ReelCount; reelIndex++)
        {
            if (IsDone || Skipping)
                continue;

            // Adding centerLine to the reel's stop and wrapping by strip length finds the centre
            // symbol, e.g. stop 19 on a 20-symbol strip gives (19 + 1) % 20 = 0.
            int offsetIndex = (results[reelIndex] + centerLine) % config.Layout[reelIndex].Count;
            
            var symbolAtReelIndex = config.Layout[reelIndex][offsetIndex].Symbol;
            // A reel that already shows the actual symbol gets no reveal.
            if (symbolAtReelIndex == actualSymbols[reelIndex])
                continue;

            GameObject mysteryReelPrefab = View.LoadAsset<GameObject>(config.Name + "_MysteryReel");
            if (mysteryReelPrefab == null)
                continue;

            GameObject reelObject = Util.InstantiateOnParent(mysteryReelPrefab, View.Reels[reelIndex].transform);
            reelObject.transform.localPosition = Vector3.zero;

            // Skipping here happens before the real reel's art is hidden, so that reel stays
            // visible.
            if (reelObject.transform.parent == null || !reelObject.activeInHierarchy)
            {
                continue;
            }

            var audioEvent = reelObject.GetComponent<PlayAudioOnEvent>();
            if (audioEvent != null)
            {
                audioEvent.OnEvent("Spinning");
            }

            MysteryReel = reelObject.GetComponentInChildren<SimpleReelView>();
            if (MysteryReel == null)
                continue;

            // Only the first mystery config is used. Its Substitutes order sets the temporary
            // strip, and names not found in config.Symbols are left out.
            var mysterySymbolConfig = config.MysterySymbolConfigs[0];

            List<Engine.WeightedSymbol> symbols = new List<Engine.WeightedSymbol>();
            foreach (string symbolName in mysterySymbolConfig.Substitutes)
            {
                var symbol = config.Symbols.FirstOrDefault(s => s.Name == symbolName);
                if (symbol == null)
                    continue;

                symbols.Add(new Engine.WeightedSymbol() { Symbol = symbol });
            }

            // Assign a symbol art set from an existing reel and hide it so we can inject our reel behind it
            var existingReel = View.Reels[reelIndex];
            // The real symbols are hidden while the temporary reel spins; OnReelStopped shows them
            // again.
            existingReel.SymbolHolder.gameObject.SetActive(false);

            MysteryReel.SymbolArtSet = existingReel.SymbolArtSet;

            MysteryReel.Init(symbols, 3, reelIndex, config, View.SymbolSortOrderOverride);
            MysteryReel.SetPosition(UnityEngine.Random.Range(0, symbols.Count - 1));
            MysteryReel.transform.localPosition = Vector3.zero;

            SimpleSound sound;
            if (View.Root.AudioReferences == null)
                sound = new SimpleSound(config.Name);
            else
                sound = new SimpleSound(View.Root.AudioReferences.ToLookupMap());

            MysteryReel.Spin(2.5f, null);

            sound.Play("Mystery_Reveal", false, true);

            MysteryReel.ScaleSpeedSmooth(0.5f, 1.5f);

            yield return new WaitForSeconds(1.5f);

            if (IsDone || Skipping)
                continue;

            // The stop is one place before the actual symbol in Substitutes, wrapping to the end.
            // With four substitutes and the actual symbol at index 0, the stop is -1 + 4 = 3.
            int stop = mysterySymbolConfig.Substitutes.IndexOf(actualSymbols[reelIndex].Name) - 1;
            if (stop < 0)
                stop += mysterySymbolConfig.Substitutes.Count;

            // Runs when the temporary reel halts: plays the stop sound and applies the view's stop
            // curve.
            MysteryReel.OnReelStopped += (b) =>
            {
                sound.Play("Mystery_Stop", false, true);

                MysteryReel.FollowCurve(View.ReelStopCurve, null);
            };

            MysteryReel.StopAt(stop);

            // Polls once per frame. The null check covers the temporary reel being destroyed by a
            // skip.
            while (!IsDone && !Skipping && MysteryReel != null && MysteryReel.IsSpinning)
            {
                yield return null;
            }

            if (IsDone || Skipping)
                continue;

            if (audioEvent != null)
            {
                audioEvent.OnEvent("End");
            }

            yield return new WaitForSeconds(0.3f);

            if (IsDone || Skipping)
                continue;

            // Swap out the mystery reel with the actual
            OnReelStopped(reelIndex);
        }

        // Final pause after the last reel before Process ends.
        yield return new WaitForSeconds(1.0f);
    }

    public override bool Skip()
    {
        // A second skip, or a skip after completion, starts nothing and reports false.
        if (IsDone || Skipping)
        {
            return false;
        }

        // Runs on a separate runner, so it keeps going regardless of where Process is waiting.
        UnityRunner.Instance.StartCoroutine(OnSkipReels());
        return true;
    }

    private IEnumerator OnSkipReels()
    {
        Skipping = true;
        // Every reel is resolved, including reels that needed no reveal; those just get their
        // actual symbol written again.
        for (int reelIndex = 0; reelIndex < Config.ReelCount; reelIndex++)
        {
            OnReelStopped(reelIndex);
        }

        SimpleSound sound;
        if (View.Root.AudioReferences == null)
            sound = new SimpleSound(Config.Name);
        else
            sound = new SimpleSound(View.Root.AudioReferences.ToLookupMap());

        sound.Play("Mystery_Stop", false, true);

        yield return new WaitForSeconds(1f);

        // Completes only after the one-second pause, so the stop sound can play.
        Complete();
    }

    private void OnReelStopped(int reelIndex)
    {
        // Once the operation is done, reel art is left untouched.
        if (IsDone)
        {
            return;
        }

        var config = Config as Engine.SingleLineSlotConfig;
        var actualSymbols = LastSpin.Result.MysteryReveal.ActualResults;

        int centerLine = config.VisibleSymbolsPerReel / 2;

        if (MysteryReel != null && MysteryReel.gameObject != null)
        {
            GameObject.Destroy(MysteryReel.gameObject);
        }

        // Show existing reel art
        var existingReel = View.Reels[reelIndex];
        existingReel.SymbolHolder.gameObject.SetActive(true);

        // Puts the actual symbol in the centre row so the real reel matches the spin result.
        existingReel.SetSymbolAtIndex(centerLine, actualSymbols[reelIndex]);

        GameObject effect = null;
        // The win effect is optional; it is only shown if an asset named after the config exists.
        effect = View.LoadAsset<GameObject>(config.Name + "_VFX_Win");
        if (effect != null)
        {
            GameObject obj = Util.InstantiateOnParent(effect, View.Reels[reelIndex].transform);
            obj.transform.localPosition = Vector3.zero;
        }
    }
}

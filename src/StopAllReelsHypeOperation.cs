/*
 * Stops each reel at the last spin's final positions and stretches the stop with tease animations
 * on reels flagged by the result's hype data. With hype data and no quick stop, Process walks the
 * reels in order. Flagged reels run the Slow, Fast, Burst or MultiBurst tease chosen by HypeType,
 * and the other reels get a plain stop. Otherwise, or when QuickStop is set, reels stop at a fixed
 * interval. Each tease loads a VFX prefab under the reel, changes the reel's speed scale over time
 * and ends by stopping the reel. As each reel stops, OnReelStopped plays a hit sound and
 * bonus-count voice lines, with CurrentBonusCount carried from one reel to the next.
 */
using System;
using System.Collections;
using Engine;
using UnityEngine;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class StopAllReelsHypeOperation : StopAllReelsOperation
{
    private SimpleSound SoundFX;

    /// <summary>
    /// The base receives 0.5 seconds, but StopTimeSeconds is then replaced by secondsBetweenStops.
    /// Because the operation cannot be skipped and does not auto-complete, its stops are not cut
    /// short by a skip.
    /// </summary>
    public StopAllReelsHypeOperation(SimpleMachineView view, float secondsBetweenStops = .5f) :
        base(view, .5f)
    {
        HighlightBonusSymbols = true;
        AutoComplete = false;
        Skippable = false;
        StopTimeSeconds = secondsBetweenStops;
        SoundFX = new SimpleSound(View.Machine.Config.Name);

    }
    
    /// <summary>
    /// Bonus symbols seen so far across stopped reels. It grows with each reel that stops during
    /// this operation.
    /// </summary>
    private int CurrentBonusCount { get; set; }

    protected override IEnumerator Process()
    {
        Spin result = View.LastSpinResult.Spin;

        // leave early if no result 
        if (result == null || View.Reels.Count == 0)
        {
            UnityEngine.Debug.LogError("Unable to stop reels. Unknown reel or stop position");
            yield break;
        }

        // Listeners are set up before any reel is told to stop.
        SetupReelListeners();

        HypeResults hype = result.Result.HypeResults;

        if (hype != null && !QuickStop)
        {
            for (int r = 0; r < View.Reels.Count; r++)
            {
                SimpleReelView reel = View.Reels[r];

                // Lets default to 5 sec tease, if it is give - overide it.
                float hypeTime = 5f;
                bool playHype = true;

                // The tease length defaults to 5 seconds and is replaced only by a positive
                // HypeSeconds.
                if (hype.HypeSeconds > 0f)
                {
                    hypeTime = hype.HypeSeconds;
                }

                if (hype.ReelHypes != null)
                {
                    if (hype.ReelHypes[r])
                    {
                        switch (hype.HypeType)
                        {
                            case "Slow":
                                yield return DoSlowTease(reel, result, hypeTime, r);
                                break;
                            case "Fast":
                                yield return DoFastTease(reel, result, hypeTime, r);
                                break;
                            case "Burst":
                                yield return DoTeaseBurst(reel, result, hypeTime, r);
                                break;
                            case "MultiBurst":
                                // MultiBurst teases this reel and every later reel together, then
                                // ends Process, so the per-reel loop does not reach the later
                                // reels.
                                yield return DoTeaseMultiBurst(result, hypeTime, r);
                                yield break;
                            default:
                                // An unknown HypeType throws and aborts the stop sequence.
                                throw new NotImplementedException("The specified hype type is not implemented or possibly mispelled: " + hype.HypeType);
                        }
                    }
                    else
                    {
                        playHype = false;
                    }
                }
                else
                {
                    playHype = false;
                }

                // The wait follows every reel, including after a tease has already stopped it. A
                // non-flagged reel stops only after this wait.
                yield return new WaitForSeconds(StopTimeSeconds);

                // If we are not going to play any tease then just spoof a stop reel.
                if (!playHype)
                {
                    reel.StopAt(result.Result.FinalPositions[r]);
                }
            }
        }
        else
        {
            // Plain path: the first reel stops immediately, and each later reel waits out
            // StopTimeSeconds from the previous stop. For example, with 0.5 seconds and 5 reels,
            // stops happen at about 0, 0.5, 1.0, 1.5 and 2.0 seconds. QuickStop ends every wait at
            // once.
            NextStopTime = Time.time + StopTimeSeconds;

            // stop each reel one-by-one
            for (int r = 0; r < View.Reels.Count; r++)
            {
                SimpleReelView reel = View.Reels[r];

                reel.StopAt(result.Result.FinalPositions[r]);

                while (!QuickStop && Time.time < NextStopTime)
                {
                    yield return null;
                }

                NextStopTime = Time.time + StopTimeSeconds;
            }
        }
    }

    /// <summary>
    /// Slows the reel over ten equal steps. The speed scale rises by 0.05 each step to reach 0.5,
    /// so a 5-second tease waits 0.5 seconds per step. The scale then returns to 1 before the reel
    /// stops.
    /// </summary>
    private IEnumerator DoSlowTease(SimpleReelView reel, Spin result, float hypeTime, int reelIndex)
    {
        // Play SFX
        SoundFX.Play(Sound.HypeTease, false, 1);
        reel.SetSymbolImageSuffix(string.Empty);
        // Create VFX
        LoadVFX("VFX_hype_slow", reel.transform);
        float speecInc = 0f;
        int increments = 10;
        for (int i = 0; i < increments; ++i)
        {
            speecInc += .05f;
            reel.ScaleSpeed(speecInc, true);
            yield return new WaitForSeconds(hypeTime / increments);
        }

        reel.ScaleSpeed(1f, true);
        reel.StopAt(result.Result.FinalPositions[reelIndex]);
    }

    /// <summary>
    /// Speeds the reel up over ten equal steps, with the scale going 0.5, 1.0 and so on up to 5.0.
    /// From the sixth step, at scale 3.0, symbols switch to their _spin images.
    /// </summary>
    private IEnumerator DoFastTease(SimpleReelView reel, Spin result, float hypeTime, int reelIndex)
    {
        // Play SFX
        SoundFX.Play(Sound.HypeTease, false, 0);
        // Create VFX
        LoadVFX("VFX_hype_fast", reel.transform);
        float speecInc = 0f;
        int increments = 10;
        reel.SetSymbolImageSuffix(string.Empty);
        for (int i = 0; i < increments; ++i)
        {
            if (i == 5)
            {
                reel.SetSymbolImageSuffix("_spin");
            }
            speecInc += .5f;
            reel.ScaleSpeed(speecInc, true);
            yield return new WaitForSeconds(hypeTime / increments);
        }

        reel.SetSymbolImageSuffix(string.Empty);
        // The strip is placed one position before the target before the stop is requested, here
        // and in the other teases.
        reel.SetPosition(result.Result.FinalPositions[reelIndex]-1);
        reel.StopAt(result.Result.FinalPositions[reelIndex]);
    }

    private IEnumerator DoTeaseBurst(SimpleReelView reel, Spin result, float hypeTime, int reelIndex)
    {
        // Create VFX
        LoadVFX("VFX_hype_burst", reel.transform);

        // Random.Range with int arguments excludes the upper bound, so 2, 3 or 4 bursts.
        int numBursts = Random.Range(2, 5);
        float playTime = 0;
        float slowTime = .25f;
        float fastTime = 1f;
        
        for (int i = 0; i < numBursts; i++)
        {
            reel.SetSymbolImageSuffix(string.Empty);
            reel.ScaleSpeed(.01f, true);
            yield return new WaitForSeconds(slowTime);
            // Play SFX
            SoundFX.Play(Sound.HypeBurst, true, i);

            reel.SetSymbolImageSuffix("_spin");
            reel.ScaleSpeed(3, true);
            yield return new WaitForSeconds(fastTime);
            // Each burst counts as 1.25 seconds. The loop ends early once the total passes
            // hypeTime. For example, a 2-second tease stops after 2 bursts. With the 5-second
            // default, 4 bursts total exactly 5, which does not pass it, so the random count
            // decides.
            playTime += slowTime + fastTime;
            if (playTime > hypeTime)
            {
                break;
            }
        }

        reel.SetSymbolImageSuffix(string.Empty);
        reel.SetPosition(result.Result.FinalPositions[reelIndex]-1);
        reel.StopAt(result.Result.FinalPositions[reelIndex]);
    }

    /// <summary>
    /// Runs the burst pattern on the starting reel and all later reels in step. It adds one extra
    /// second of lead-in after the effects load, then stops each of those reels at its final
    /// position.
    /// </summary>
    private IEnumerator DoTeaseMultiBurst(Spin result, float hypeTime, int startingReelIndex)
    {
        float playTime = 0;
        float slowTime = .25f;
        float fastTime = 1f;

        SimpleReelView reel = null;
        int numBursts = Random.Range(2, 5);

        for (int i = startingReelIndex; i < View.Reels.Count; ++i)
        {
            // Create VFX
            reel = View.Reels[i];
            LoadVFX("VFX_hype_burst", reel.transform);
        }

        yield return new WaitForSeconds(1f);
        for (int i = 0; i < numBursts; i++)
        {
            for (int x = startingReelIndex; x < View.Reels.Count; ++x)
            {
                reel = View.Reels[x];
                reel.SetSymbolImageSuffix(string.Empty);
                reel.ScaleSpeed(.01f, true);
            }

            // These literal waits match slowTime and fastTime, which are used only for the
            // playTime total.
            yield return new WaitForSeconds(.25f);

            for (int x = startingReelIndex; x < View.Reels.Count; ++x)
            {
                reel = View.Reels[x];
                reel.SetSymbolImageSuffix("_spin");
                reel.ScaleSpeed(3, true);
            }
            // Play SFX
            SoundFX.Play(Sound.HypeBurst, true, 5);

            yield return new WaitForSeconds(1f);
            playTime += slowTime + fastTime;
            if (playTime > hypeTime)
            {
                break;
            }
        }

        for (int r = startingReelIndex; r < View.Reels.Count; ++r)
        {
            reel = View.Reels[r];

            reel.SetPosition(result.Result.FinalPositions[r]-1);
            reel.StopAt(result.Result.FinalPositions[r]);
        }
        yield return null;
    }

    /// <summary>
    /// Tries the bare asset name, then the same name under VFX/. A found prefab is instantiated
    /// under the reel and the copy is added to AnticipationInstances. The method returns the loaded
    /// prefab itself. If neither name loads, it throws, which ends the calling tease before its
    /// reel is stopped.
    /// </summary>
    private GameObject LoadVFX(string vfx, Transform reelLocation)
    {
        GameObject go = View.LoadAsset<GameObject>(vfx);

        if (go == null)
        {
            go = View.LoadAsset<GameObject>("VFX/" + vfx);
        }

        if (go != null)
        {
            AnticipationInstances.Add(go.InstantiateOnParent(reelLocation));
            return go;
        }
        else
        {
            throw new Exception("VFX not found: " + vfx);
        }
    }

    protected override void OnReelStopped(SimpleReelView reelView)
    {
        // The base handling runs before the hype hit sound and the voice line.
        base.OnReelStopped(reelView);
        PlayHypeHitSound(reelView);
        PlayVOBonusCount(reelView);
    }

    /// <summary>
    /// Plays the result's HitSound, when it is set, as soon as a visible row of the stopped reel
    /// shows the HypeMachine bonus symbol. The scan then stops, so this plays at most once per reel
    /// stop.
    /// </summary>
    private void PlayHypeHitSound(SimpleReelView reelView)
    {
        HypeResults result = View.LastSpinResult.Spin.Result.HypeResults;

        if (result != null)
        {
            HypeMachine hypeView = View as HypeMachine;

            bool containsHype = false;

            for (int s = 0; s < reelView.VisibleSymbolHeight; s++)
            {
                if (s >= 0 && s <= reelView.VisibleSymbolHeight)
                {
                    foreach(Symbol symbol in result.Symbols)
                    {
                        if (reelView.GetSymbolAtIndex(s).SymbolName == hypeView.BonusSymbolName)
                        {
                            containsHype = true;
                            break;
                        }
                    }

                    if (containsHype)
                    {
                        if (!string.IsNullOrEmpty(result.HitSound))
                        {
                            View.PlayMachineAudio(View.Machine.Config.Name, result.HitSound, string.Empty, false);
                        }
                        break;
                    }
                }
            }
        }
    }

    private void PlayVOBonusCount(SimpleReelView reelView)
    {
        // Count the number of bonus symbols
        bool containsHype = false;
        // Every visible bonus symbol adds one to the running count, so a reel showing two adds
        // two.
        for (int s = 0; s < reelView.VisibleSymbolHeight; s++)
        {
            if (reelView.GetSymbolAtIndex(s).SymbolName == View.BonusSymbolName)
            {
                CurrentBonusCount++;
                containsHype = true;
            }
        }

        // Under QuickStop the count still grows, but no voice line plays.
        if (containsHype && !QuickStop)
        {
            // Two-digit suffix for the number clip. For example, a count of 3 becomes 03.
            string count = string.Format("{0:00}", CurrentBonusCount);

            int badgesToGo = View.MinBonusTriggerCount - CurrentBonusCount;

            if (View is HypeMachine)
            {
                // The override always plays the number clip.
                if ((View as HypeMachine).OnlyPlaySymbolLandVOAudioOverride)
                {
                    View.PlayMachineAudio(View.Machine.Config.Name, "vo_number_", count, false);
                }
                else if (CurrentBonusCount >= View.MinBonusTriggerCount)
                {
                    // No suffix available. Play congrats or awesome at random.
                    if (UnityEngine.Random.Range(0, 2) == 0)
                    {
                        View.PlayMachineAudio(View.Machine.Config.Name, "vo_congrats", string.Empty, false);
                    }
                    else
                    {
                        View.PlayMachineAudio(View.Machine.Config.Name, "vo_awesome", string.Empty, false);
                    }
                }
                else
                {
                    int badgesToGoSS = View.MinBonusTriggerCount - CurrentBonusCount;

                    // The "more" lines are skipped on the last reel. For example, with a trigger
                    // count of 3 and one bonus seen on an earlier reel, vo_bonus_2more plays.
                    if (badgesToGoSS == 2 && View.Reels[View.Reels.Count - 1] != reelView)
                    {
                        View.PlayMachineAudio(View.Machine.Config.Name, "vo_bonus_2more", string.Empty, false);
                    }
                    else if (badgesToGoSS == 1 && View.Reels[View.Reels.Count - 1] != reelView)
                    {
                        View.PlayMachineAudio(View.Machine.Config.Name, "vo_bonus_1more", string.Empty, false);
                    }
                    else if (View.IsSecondaryMachine())
                    {
                        View.PlayMachineAudio(View.Machine.Config.Name, "vo_number_", count, false);
                    }
                }
            }
        }
    }
}

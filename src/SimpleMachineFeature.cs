/*
 * Base behaviour for a slot-machine feature view, tying one engine machine to its
 * SimpleMachineRoot and driving presentation through a shared MachineOperationQueue. Init must run
 * before anything that touches Root or Machine, and it subscribes the queue-empty callback so an
 * idle queue triggers the exit check. Spinning, UI blocking and skipping are all answered by that
 * queue's state. Bonus entry and exit are logged through StatsManager, and exit also feeds
 * missions and queues a later exit check. Music, mixer group and loop flag are chosen together by
 * whether Root has counted any spin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;
using UnityEngine.Audio;

public class SimpleMachineFeature : MonoBehaviour
{
    public Action OnIdle { get; set; }

    public Engine.ISlotMachine Machine { get; protected set; }
    public List<AudioSource> TrackedSounds { get; protected set; }

    protected MachineOperationQueue OperationQueue = new MachineOperationQueue();
    public SimpleMachineRoot Root { get; protected set; }

    [Header("Audio")]
    public AudioClip Music;
    public AudioMixerGroup MusicMixerGroup;
    public AudioClip PostFirstSpinMusic;
    public AudioMixerGroup PostFirstSpinMusicMixerGroup;
    public AudioClip BonusWinAudio;
    public bool LoopMusic = true;
    public bool LoopPostFirstSpinMusic = true;
    public float FadeAmount = 0.3f;

    [Space(10)]
    public bool IsProgressive;

    public UXConfig UXData { get; set; }
    public bool ShouldExit { get; set; }

	public bool AllowMusicFading = true;

    /// <summary>
    /// The Machine check makes repeat calls no-ops, so the queue-empty handler is attached only
    /// once per instance and TrackedSounds is not replaced.
    /// </summary>
    public virtual void Init(Engine.ISlotMachine machine, SimpleMachineRoot root)
    {
        if (Machine != null)
        {
            return;
        }

        TrackedSounds = new List<AudioSource>();
        Machine = machine;
        Root = root;
        UXData = PlatformConstants.GetConfig<UXConfig>();
        OperationQueue.OnQueueEmpty += OnQueueEmpty;
    }

    /// <summary>
    /// Switches the audio mixer snapshot every time the component is enabled, not just the first
    /// time.
    /// </summary>
    protected virtual void OnEnable()
    {
        ChangeSnapshot();
    }
    public virtual void ChangeSnapshot()
    {
        SlotsAudioManager.Instance.ChangeMixerSnapshot("Bonus play mode");
    }

    /// <summary>
    /// Returns true only when the active config has at least one ConcurrentScatterPayout. During
    /// free spins, the secondary machine identified as "FreeSpin" supplies the config; if none
    /// exists, the primary config is used. A null config gives false.
    /// </summary>
    public bool HasConcurrentScatters()
    {
        var config = Root.Logic.Config;

        // Need to check the Secondary machine for the config if we are in free spins
        if (Root.Logic.IsInFreeSpin())
        {
            var freeSpinMachine = Root.Logic.SecondaryMachines.FirstOrDefault(m => m.GetMachineIdentifier() == "FreeSpin");
            if (freeSpinMachine != null)
            {
                config = freeSpinMachine.Config;
            }
        }

        if (config != null)
        {
            var concurrentScatters = config.Payouts.FindAll(p => p is Engine.ConcurrentScatterPayout);
            if (concurrentScatters != null && concurrentScatters.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    public virtual bool CanSpin()
    {
        return OperationQueue.IsEmpty();
    }

    public virtual bool IsBlockingUIActions()
    {
        return OperationQueue.IsBlockingUIActions();
    }

    public virtual void TrySkip()
    {
        OperationQueue.Skip();
    }

    public virtual void PostRootInit() { }
    public virtual void PrepForSpin() { }
    public virtual void DoSpin(FeatureActionResult spin) { }
    public virtual void AnimateIn() { }

    public virtual void FlushBackgroundQueue()
    {
        OperationQueue.ClearBackgroundQueue();
    }

    public T LoadAsset<T>(string assetName) where T : UnityEngine.Object
    {
        return Root.LoadAsset<T>(assetName);
    }

    protected void TrackEnterBonus(ISlotMachine newMachine)
    {
        StatsManager.Instance.LogEvent("EnterBonus", new Dictionary<string, object>()
        {
            { "Type", newMachine.GetMachineIdentifier() },
            { "Machine", Root.GetMachineName() }
        });
    }

    /// <summary>
    /// With countsForMission set, this reports the result to missions and queues the mission
    /// completion and an exit check. Stats logging and the stored FinalizeExitBonusAmount resource
    /// happen in either case.
    /// </summary>
    protected void FinalizeExitBonus(double creditsWon, bool countsForMission = true)
    {
        if (countsForMission)
        {
            MissionManager.Instance.OnBonusResult(creditsWon, Root.MachineName);
            OperationQueue.Push(new MissionOnCompletionOperation(this, Root.Logic, UserManager.Instance.User));
            OperationQueue.Push(new LambdaOperation(CheckShouldExit));
        }

        StatsManager.Instance.LogEvent("ExitBonus", new Dictionary<string, object>()
        {
           { "Type", Machine.GetMachineIdentifier() },
           { "Machine", Root.GetMachineName() },
           { "CreditsWon", creditsWon },
           { "BetSize", UserManager.Instance.User.BetAmount }
        });
        UserManager.Instance.User.SetResource("FinalizeExitBonusAmount", creditsWon);
    }

    protected virtual void OnQueueEmpty()
    {
        CheckShouldExit();
    }

    /// <summary>
    /// ShouldExit is set from outside; this only acts on it and returns to the lobby when it is
    /// true.
    /// </summary>
    protected void CheckShouldExit()
    {
        if (ShouldExit)
        {
            Root.UI_OnGotoLobby(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The asset path joins machine name, "Audio/", name and num; for example "X", "Win", "2" gives
    /// "XAudio/Win2". The mixer path plays on Root's AudioSource only when that exists and sound is
    /// not muted; otherwise the clip goes to SlotsAudioManager.
    /// </summary>
    public void PlayMachineAudio(string machineName, string name, string num = "", bool isMixer = false)
    {
        var clip = LoadAsset<AudioClip>(machineName + "Audio/" + name + num);
        if (clip != null)
        {
            if (isMixer && Root.AudioSource != null && !UserManager.Instance.User.MuteSound)
            {
                Root.AudioSource.clip = clip;
                Root.AudioSource.Play();
            }
            else
            {
                SlotsAudioManager.Instance.Play(clip, 1f, 0f, clip.length, null);
            }
        }
    }

    public void UpdateBetButtonStates(bool enabled)
    {
        Root.UI.CurrentSlotMachineUI.SetBetButtonStates(enabled);

        if (!Root.Logic.IsInFreeSpin())
        {
            // Bets are looked up for the user's level plus 10. betIndex stays 0 when no bet
            // matches, so an unmatched bet disables decrease. With 5 bets and a match at index 4,
            // increase is disabled and decrease is enabled. An empty list enables increase and
            // disables decrease.
            var betsForLevel = ConfigManager.Instance.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum + 10, Root.Logic.PrimaryMachine.Config.Name);
            int betIndex = 0;
            for (int i = 0; i < betsForLevel.Count; i++)
            {
                if (UserManager.Instance.User.BetAmount == betsForLevel[i].BetAmount)
                {
                    betIndex = i;
                    break;
                }
            }

            Root.UI.CurrentSlotMachineUI.UpdateBetButton(betIndex != betsForLevel.Count - 1, betIndex != 0);
        }
    }

    /// <summary>
    /// The post-first-spin clip applies only once Root.SpinCount is above 0 and that clip is
    /// assigned; otherwise Music is used.
    /// </summary>
    public AudioClip GetCurrentMusic()
    {
        if (Root.SpinCount > 0 && PostFirstSpinMusic != null)
        {
            return PostFirstSpinMusic;
        }
        else
        {
            return Music;
        }
    }
    /// <summary>
    /// Uses the same rule as GetCurrentMusic, but tests the mixer field itself, so a missing
    /// post-first-spin group falls back to MusicMixerGroup on its own.
    /// </summary>
    public AudioMixerGroup GetCurrentMusicMixer()
    {
        if (Root.SpinCount > 0 && PostFirstSpinMusicMixerGroup != null)
        {
            return PostFirstSpinMusicMixerGroup;
        }
        else
        {
            return MusicMixerGroup;
        }
    }
    /// <summary>
    /// This is keyed on PostFirstSpinMusic, not the mixer group, so the loop flag always matches
    /// the clip GetCurrentMusic returns.
    /// </summary>
    public bool ShouldLoopCurrentMusic()
    {
        if (Root.SpinCount > 0 && PostFirstSpinMusic != null)
        {
            return LoopPostFirstSpinMusic;
        }
        else
        {
            return LoopMusic;
        }
    }
}

/*
 * Whenever ItemToScale is active and no animation is running, plays an elastic pulse. The pulse
 * scales up by ScaleAmount over half of BounceDuration, scales back over the other half, waits
 * AnimationDelayGap, then restores the base scale and clears IsPlayingAnimation. Because of this,
 * the pulse repeats while the item stays active, unless DisableAfterAniamtion turns the item off
 * after each one. The Sequence is kept so it can be finished and killed before a new one starts
 * and on destroy.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class ScaleElasticOnGameobjectActive : MonoBehaviour {

    public GameObject ItemToScale;
    public float BounceDuration;
    public float ScaleAmount;
    public float AnimationDelayGap;
    public bool DisableAfterAniamtion;

    private Vector3 StartScale;
    private Vector3 EndScale;
    private bool IsPlayingAnimation;
    private Sequence CurrentSequence;

    void Start () {

        if (ItemToScale != null)
        {
            // The base scale is captured once, so every pulse restarts from it and pulses never
            // compound. EndScale keeps z: (1,1,1) with ScaleAmount 1.2 gives (1.2,1.2,1).
            StartScale = new Vector3(ItemToScale.transform.localScale.x, ItemToScale.transform.localScale.y, ItemToScale.transform.localScale.z);
            EndScale = new Vector3(ItemToScale.transform.localScale.x * ScaleAmount, ItemToScale.transform.localScale.y * ScaleAmount, ItemToScale.transform.localScale.z);
        }

    }

    void Update() {

        if (ItemToScale != null && ItemToScale.activeSelf  && !IsPlayingAnimation)
        {
            // The flag is set before the sequence is built, so later Updates do not start a second
            // pulse while this one runs.
            IsPlayingAnimation = true;
            // Finishes any previous sequence and kills it so that two tweens never drive
            // localScale at once.
            CleanSequence();

            ItemToScale.transform.localScale = new Vector3(StartScale.x, StartScale.y, StartScale.z);

            CurrentSequence = new Sequence();

            //append
            CurrentSequence.Append(HOTween.To(ItemToScale.transform, BounceDuration / 2f, new TweenParms().Prop("localScale", EndScale).Ease(EaseType.EaseInElastic)));
            CurrentSequence.Append(HOTween.To(ItemToScale.transform, BounceDuration / 2f, new TweenParms().Prop("localScale", StartScale).Ease(EaseType.EaseOutElastic)));
            CurrentSequence.AppendInterval(AnimationDelayGap);
            CurrentSequence.AppendCallback(() =>
            {
                ItemToScale.transform.localScale = new Vector3(StartScale.x, StartScale.y, StartScale.z);
                // Clearing the flag lets the next Update start another pulse if the item is still
                // active.
                IsPlayingAnimation = false;

                if(DisableAfterAniamtion && ItemToScale != null)
                {
                    ItemToScale.SetActive(false);
                }

                return;
            });

            CurrentSequence.Play();
        }
    }

    private void CleanSequence()
    {
        if (CurrentSequence != null)
        {
            CurrentSequence.Complete();
            CurrentSequence.Kill();
        }
    }

    private void OnDestroy()
    {
        CleanSequence();
    }
}

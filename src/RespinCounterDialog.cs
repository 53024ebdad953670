/*
 * Shows a respin count in a dialog that slides vertically into view on Init and back out when
 * closed. Init places the dialog at AnimateOutPositionY, tweens it to AnimateInPositionY and
 * writes the count. Close raises OnComplete, then OnClose tweens the dialog back out and runs the
 * base close once the out tween's duration has passed. Every frame, Update hides the shared modal
 * background through the UILogic found in Start.
 */
using System;
using Holoville.HOTween;
using UnityEngine;

public class RespinCounterDialog : DialogView
{
    public int displayRewardAmount;
    public GameObject RewardObject;
    public tk2dTextMesh RewardTextMiddle;

    private const float CloseDialogDelay = 0.7f;
    private const float CountMoneyTime = 1.5f;
    private int Credits;
    private UILogic UI;
    /// <summary>
    /// Horizontal shift in units. It is 0 by default and 56 when the TournamentsV2 experiment is 1,
    /// and it is added both on the way in and on the way out. Start resets it to 0.
    /// </summary>
    private float XOffset;

    public event EventHandler OnComplete;

    public event EventHandler OnGotoMap;

    public Assets.SlotMachineLogic.DialogManager DialogManager;

    private void Start()
    {
        UI = FindObjectOfType<UILogic>();
        XOffset = 0f;
    }

    public void Update()
    {
        supressModalBG();
    }

    public void SetCounterText(int num)
    {
        // Concatenating with an empty string gives the number's plain decimal text, so 3 becomes
        // "3".
        RewardTextMiddle.text = num + string.Empty;
    }

    public override void Open()
    {
        base.Open();
    }

    public void Close()
    {
        if (OnComplete != null)
        {
            OnComplete(this, EventArgs.Empty);
        }

        OnClose();
    }

    private void supressModalBG()
    {
        if (UI != null)
        {
            UI.HideModalBG();
        }
    }

    public void OnClose(bool animate = true)
    {
        // Moves from the current local position, shifted by XOffset, to AnimateOutPositionY over
        // AnimationOutZoomDuration along CurveOut. The animate parameter is not read.
        HOTween.To(transform, AnimationOutZoomDuration,
                   new TweenParms().Prop("localPosition",
                                         new Vector3(transform.localPosition.x
                                                     +
                                                     XOffset,
                                                     AnimateOutPositionY, 0f)).Ease(
                       CurveOut));
        // The sequence acts only as a timer: an interval as long as the out tween, then the base
        // close, so the dialog closes after the slide finishes.
        var disappearSequence = new Holoville.HOTween.Sequence();
        disappearSequence.AppendInterval(AnimationOutZoomDuration);
        disappearSequence.AppendCallback(() => { base.Close(); });
        disappearSequence.Play();
    }

    public float AnimateInPositionY;
    public float AnimateOutPositionY;
    public AnimationCurve CurveIn;
    public AnimationCurve CurveOut;
    public float AnimationInZoomDuration;
    public float AnimationOutZoomDuration;

    public void Init(int respinCount)
    {
        if (UserManager.Instance.GetExperiment("TournamentsV2") == 1)
        {
            XOffset = 56f;
        }
        // Sets the world position, not the local one, to the out height. The in tween below then
        // starts from there.
        transform.position = new Vector3(transform.position.x + XOffset,
                                         AnimateOutPositionY, transform.position.z);
        // Tweens the local Y to AnimateInPositionY along CurveIn and keeps the x just set.
        HOTween.To(transform, AnimationInZoomDuration,
                   new TweenParms().Prop("localPosition",
                                         new Vector3(transform.localPosition.x,
                                                     AnimateInPositionY, 0f)).Ease(
                       CurveIn));
        SetCounterText(respinCount);
    }
}

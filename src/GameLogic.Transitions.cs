/*
 * Moves the game between the main slot, free-spin slot, bonus and progressive screens. Transition
 * picks the target screen and fires its entrance or exit effect, then either starts a
 * snapshot-based flip or calls ShowTransitionDialog. That dialog step may park the rest in
 * TransitionApproveAction until the player confirms. CompleteTransition then finishes the flip,
 * runs a solid-colour fade that OnGUI draws from the Fade and FadeAlpha fields, or swaps screens
 * at once. The flip, fade and instant paths each end by raising TransitionComplete.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Engine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

/*
 * This file implements the necessary state, transition states, and skinning
 * across states in the game. So for example going into or out of free spins.
 */
public partial class GameLogic : MonoBehaviour {
    /// <summary>
    /// Raised once the destination is visible and CurrentScreen points to it. One-shot handlers
    /// such as BackToMainTransitionComplete remove themselves when they run.
    /// </summary>
    public event EventHandler TransitionComplete;
    /// <summary>
    /// The notification shows the payline count of the screen that is now current, so it reflects
    /// the destination machine rather than the one left behind.
    /// </summary>
    public void RaiseTransitionComplete() {
        if (CurrentScreen is SlotMachineView) {
            UI.UpdateNotif("Playing " + (CurrentScreen as SlotMachineView).Config.Paylines.Count + " lines - Good Luck!");
        }

        if (TransitionComplete != null) {
            TransitionComplete(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Raised by the fade and instant paths at the moment screens swap. On a fade this happens
    /// while the overlay is fully opaque. The flip path never raises it.
    /// </summary>
    public event EventHandler TransitionMidway;
    public void RaiseTransitionMidway() {
        if (TransitionMidway != null) {
            TransitionMidway(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// First half of a flip. It captures the current and next slot views into the flipOrig and
    /// flipNext snapshot objects and hides the live screens. It then shrinks the original snapshot
    /// to half scale before handing off to the dialog step. EndFlipTransition later consumes both
    /// snapshots. Both screens must carry a SlotMachineView.
    /// </summary>
    public IEnumerator StartFlipTransition(TransitionTarget target, ScreenBehavior nextScreen, TransitionType type, TransitionDialog dialog, ScreenBehavior secondaryScreen = null) {
        // Waiting for the end of the frame lets the current frame finish rendering before the
        // snapshots are taken.
        yield return new WaitForEndOfFrame();

        // Dragging is switched off on both views for the whole animation. EndFlipTransition turns
        // it back on only for the destination.
        nextScreen.GetComponent<SlotMachineView>().DragModeEnabled = false;
        (CurrentScreen.GetComponent<SlotMachineView>()).DragModeEnabled = false;

        flipOrig = CurrentScreen.GetComponent<SlotMachineView>().TakeSnapshot(UI.FlipCamera);
        UI.FreeSpinSummaryDialog.SetActive(false);

        // The next screen is made visible only long enough to take its snapshot, then hidden
        // again, so neither live screen shows during the flip.
        ToggleVisibility(CurrentScreen, false);
        if (secondaryScreen != null) {
            ToggleVisibility(secondaryScreen, true);
        }

        ToggleVisibility(nextScreen, true);
        flipNext = nextScreen.GetComponent<SlotMachineView>().TakeSnapshot(UI.FlipCamera);
        ToggleVisibility(nextScreen, false);

        ToggleVisibility(CurrentScreen, false);
        if (secondaryScreen != null) {
            ToggleVisibility(secondaryScreen, false);
        }

        // flipNext starts edge-on (-90 degrees around Y) at half scale, so the relative +90 turn
        // in EndFlipTransition brings it face-on.
        flipNext.transform.rotation = Quaternion.Euler(new Vector3(0, -90, 0));
        flipNext.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
        flipOrig.SetActive(true);

        // The dialog step runs only after the original snapshot has reached half scale. With no
        // dialog it goes straight on to CompleteTransition and EndFlipTransition.
        HOTween.To(flipOrig.transform, 0.5f, new TweenParms().
            Prop("localScale", new Vector3(0.5f, 0.5f, 1f)).
            OnComplete(() => {
                ShowTransitionDialog(target, nextScreen, type, dialog, secondaryScreen);
            })
        );

        yield return null;
    }

    /// <summary>
    /// Second half of the flip, built as one sequence. flipOrig turns 90 degrees to edge-on and is
    /// swapped for flipNext. flipNext turns another 90 degrees (from -90 to 0) and grows back to
    /// full scale. Finally the snapshot is destroyed and the real screen is shown. Requires
    /// StartFlipTransition to have set both snapshots.
    /// </summary>
    public void EndFlipTransition(ScreenBehavior screen, ScreenBehavior secondaryScreen = null) {
        Sequence sequence = new Sequence();
        // The true argument makes the rotation relative, so each half turn adds 90 degrees to the
        // current orientation.
        sequence.Append(HOTween.To(flipOrig.transform, 0.5f, new TweenParms().
            Prop("rotation", Quaternion.Euler(new Vector3(0, 90, 0)), true).
            Ease(EaseType.Linear)
        ));

        sequence.AppendCallback(() => {
            GameObject.Destroy(flipOrig);
            flipNext.SetActive(true);
        });

        sequence.Append(HOTween.To(flipNext.transform, 0.5f, new TweenParms().
            Prop("rotation", Quaternion.Euler(new Vector3(0, 90, 0)), true).
            Ease(EaseType.Linear)
        ));

        sequence.AppendCallback(() => {
            UI.UpdateLargeNotif(null);
        });

        sequence.Append(HOTween.To(flipNext.transform, 0.5f, new TweenParms().
            Prop("localScale", new Vector3(1f, 1f, 1f))
        ));

        // On the flip path, CurrentScreen changes only here, so it remains the old screen for the
        // whole animation.
        sequence.AppendCallback(() => {
            GameObject.Destroy(flipNext);
            if (secondaryScreen != null) {
                ToggleVisibility(secondaryScreen, true);
            }
            ToggleVisibility(screen, true);
            CurrentScreen = screen;
            CurrentScreen.GetComponent<SlotMachineView>().DragModeEnabled = true;
            RaiseTransitionComplete();
        });

        sequence.Play();
    }

    /// <summary>
    /// Find the screen matching a ScreenStateMachine.
    /// 
    /// The default ScreenStateMachine will show the Main slot. However we cache 
    /// SlotsStateMachines so that Free Spins will resume as a if they are a new 
    /// slot loaded, whereas the default screen is presumed to be the Main Slot.
    /// </summary>
    public ScreenBehavior LookupScreen(ScreenStateMachine screenSM) {
        // Matches by reference equality of the state machines. Returns null when no screen in
        // Screens owns screenSM.
        foreach (ScreenBehavior screen in Screens) {
            if (screen.GetStateMachine() == screenSM) {
                return screen;
            }
        }

        return null;
    }

    /// <summary>
    /// Creates the machine-event bonus game for the current machine and slides to it. The callback
    /// given to the manager later returns to the main slot with a black fade. It also hooks the two
    /// one-shot handlers that hide and then destroy the bonus object.
    /// </summary>
    public void TransitionMachineEvent() {
        TriggerEffect(TriggerPoint.StartBonusEntrance);

        MachineEventBonus = MachineEventManager.Instance.CreateMachineEventBonusGame(CurrentSlotMachine.Config.Name, () => {
            Transition(TransitionTarget.MainSlot, TransitionType.FadeBlack, null);
            // These handlers are added after Transition starts. The FadeBlack coroutine only
            // raises its events on later frames, after its first yield, so both are still caught.
            this.TransitionMidway += BackToMainTransitionMidway;
            this.TransitionComplete += BackToMainTransitionComplete;
        });

        // When the manager returns no bonus game, nothing is shown and no transition starts.
        if(MachineEventBonus != null)
        {
            ShowTransitionDialog(TransitionTarget.MachineEvent, MachineEventBonus, TransitionType.Slide, null);
        }
    }

    /// <summary>
    /// Runs while the fade covers the screen. It hides the bonus object and restores the slot UI,
    /// removing itself first so it fires once.
    /// </summary>
    void BackToMainTransitionMidway(object sender, EventArgs e) {
        this.TransitionMidway -= BackToMainTransitionMidway;

        this.MachineEventBonus.gameObject.SetActive(false);
        ActivateUI();
    }

    /// <summary>
    /// After the fade finishes, the main slot is set to idle, its view is released from waiting,
    /// and the bonus object is destroyed. The cast assumes the current state machine is a
    /// SlotsStateMachine.
    /// </summary>
    void BackToMainTransitionComplete(object sender, EventArgs e) {
        this.TransitionComplete -= BackToMainTransitionComplete;

        CurrentScreenStateMachine.TransitionTo(new IdleGameState());
        ((SlotsStateMachine)CurrentScreenStateMachine).View.RaiseWaitComplete();

        GameObject.Destroy(MachineEventBonus.gameObject);
    }

    /// <summary>
    /// Elegant fading from one slot machine to another. Definitely needs a little more love,
    /// but works for now.
    /// </summary>
    public void Transition(TransitionTarget target, TransitionType type, TransitionDialog dialog = null, ScreenBehavior secondaryScreen = null) {
        // Stops any tween still moving the UI camera, so it cannot override the camera reset done
        // when screens swap.
        HOTween.Kill(this.UI.Camera.transform);

        ScreenBehavior newScreen;
        switch (target) {
            case TransitionTarget.Bonus:
                TriggerEffect(TriggerPoint.StartBonusEntrance);
                newScreen = Bonus;
                break;
            case TransitionTarget.Progressive:
                TriggerEffect(TriggerPoint.StartProgressiveEntrance);
                newScreen = Progressive;
                break;
            case TransitionTarget.FreeSpinSlot:
                TriggerEffect(TriggerPoint.StartFreeSpinEntrance);
                newScreen = FreeSpinSlot;
                SlotsAudioManager.Instance.PlayUnique(AudioReferences.Get("music_freespin"));
                break;
            // Any other target, MainSlot included, returns to the main slot and fires the exit
            // effect for whichever special screen is current.
            default:
                if (CurrentScreen == FreeSpinSlot) {
                    TriggerEffect(TriggerPoint.StartFreeSpinExit);
                }else if(CurrentScreen == Bonus){
                    TriggerEffect(TriggerPoint.StartBonusExit);
                }else if(CurrentScreen == Progressive){
                    TriggerEffect(TriggerPoint.StartProgressiveExit);
                }
                newScreen = MainSlot;
                break;
        }

        // Flip needs a coroutine to take snapshots first. Every other type goes straight to the
        // dialog step.
        if (type == TransitionType.Flip) {
            StartCoroutine(StartFlipTransition(target, newScreen, type, dialog, secondaryScreen));
        }
        else {
            ShowTransitionDialog(target, newScreen, type, dialog, secondaryScreen);
        }
    }

    /// <summary>
    /// With no dialog, the transition completes at once. A TouchToBegin dialog shows the matching
    /// background art, makes the UI modal, shows UI.TransitionDialog, and stores the completion in
    /// TransitionApproveAction for UITransitionConfirm to run on the player's tap. A PickReward
    /// dialog does the same except it confirms itself through its OnComplete event. Any other
    /// dialog type does nothing here.
    /// </summary>
    public void ShowTransitionDialog(TransitionTarget target, ScreenBehavior screen, TransitionType type, TransitionDialog dialog, ScreenBehavior secondaryScreen =null){
        if(dialog != null){
            if(dialog is TouchToBeginTransitionDialog){
                switch(target){
                    case TransitionTarget.Bonus:
                    // MachineEvent shares the bonus art. Targets without a case send no message,
                    // but the dialog still opens.
                    case TransitionTarget.MachineEvent:
                        Background.SendMessage("ShowBonusTransition", dialog, SendMessageOptions.DontRequireReceiver);
                        break;
                    case TransitionTarget.Progressive:
                        Background.SendMessage("ShowProgressiveTransition", dialog, SendMessageOptions.DontRequireReceiver);
                        break;
                    case TransitionTarget.FreeSpinSlot:
                        Background.SendMessage("ShowFreeSpinTransition", dialog, SendMessageOptions.DontRequireReceiver);
                        break;
                }

                UI.Modal = ModalMode.Dialog;
                TransitionApproveAction = () => {
                    CompleteTransition(screen, type, secondaryScreen);
                };
                UI.TransitionDialog.SetActive(true);
            }else if(dialog is PickRewardTransitionDialog){
                switch(target){
                    case TransitionTarget.Bonus:
                        Background.SendMessage("ShowBonusTransition", dialog, SendMessageOptions.DontRequireReceiver);
                        break;
                    case TransitionTarget.Progressive:
                        Background.SendMessage("ShowProgressiveTransition", dialog, SendMessageOptions.DontRequireReceiver);
                        break;
                    case TransitionTarget.FreeSpinSlot:
                        Background.SendMessage("ShowFreeSpinTransition", dialog, SendMessageOptions.DontRequireReceiver);
                        break;  
                }

                UI.Modal = ModalMode.Dialog;
                TransitionApproveAction = () => {
                    CompleteTransition(screen, type, secondaryScreen);
                };
                dialog.OnComplete += () => {
                    UITransitionConfirm();
                };
            }
        }else{
            CompleteTransition(screen, type, secondaryScreen);
        }
    }

    /// <summary>
    /// Dispatches on the transition type. Flip finishes the snapshot flip, the three flash types
    /// and FadeBlack run SolidColorTransition with different timings, and any other type swaps
    /// screens inside this call.
    /// </summary>
    public void CompleteTransition(ScreenBehavior screen, TransitionType type, ScreenBehavior secondaryScreen =null){

        
        // UI is looked up again if it has not been assigned yet.
        if (UI == null) {
            UI = GameObject.FindObjectOfType<UILogic>();
        }

        if (type == TransitionType.Flip) {
            EndFlipTransition(screen, secondaryScreen);
        }
        else if (type == TransitionType.FlashWhite) {
            UI.UpdateLargeNotif(null);
            // FlashWhite takes 0.1 s to reach white, holds for 1 s, fades out over 3 s, and has no
            // extra wait, so it lasts roughly 4.1 s.
            StartCoroutine(SolidColorTransition(screen, new Color(1, 1, 1, 1), 0.1f, 1f, 3.0f, 0f, false, secondaryScreen));
        }
        else if (type == TransitionType.FlashWhiteFast) {
            UI.UpdateLargeNotif(null);
            // FlashWhiteFast takes 0.1 s each to fade in, hold and fade out, then waits 2 s before
            // TransitionComplete.
            StartCoroutine(SolidColorTransition(screen, new Color(1, 1, 1, 1), 0.1f, 0.1f, 0.1f, 2f, false, secondaryScreen));
        }
        
        else if (type == TransitionType.FlashWhiteSuperFast) {
            UI.UpdateLargeNotif(null);
            StartCoroutine(SolidColorTransition(screen, new Color(1, 1, 1, 1), 0.1f, 0.1f, 0.1f, 0.1f, false, secondaryScreen));
        }
        else if (type == TransitionType.FadeBlack) {
            UI.UpdateLargeNotif(null);
            // FadeBlack fades in over 1 s, holds for 1 s, and fades out over 1 s.
            StartCoroutine(SolidColorTransition(screen, new Color(0, 0, 0, 1), 1f, 1f, 1f, 0f, false, secondaryScreen));
        }
        else {
            // Mirrors the midpoint of SolidColorTransition with no overlay. It hides every screen,
            // shows the secondary and target screens, makes the target current, resets the camera,
            // and raises both events in this one call.
            UI.UpdateLargeNotif(null);
            Background.SendMessage("HideTransition", SendMessageOptions.DontRequireReceiver);
            UI.Modal = ModalMode.Off;
            RaiseTransitionMidway();
            for (int i = 0; i < Screens.Length; i++) {
                ToggleVisibility(Screens[i], false);
            }
            if (secondaryScreen != null) {
                ToggleVisibility(secondaryScreen, true);
            }
            ToggleVisibility(screen, true);
            CurrentScreen = screen;
            UI.Camera.transform.position = Vector3.zero;
            RaiseTransitionComplete();
        }
    }

    /// <summary>
    /// Fades a one-pixel texture of the given color up to full opacity over inTime, then swaps
    /// screens while they are covered. It holds for waitTime, fades out over outTime, waits
    /// completionWaitTime, and finally raises TransitionComplete. OnGUI draws the overlay only
    /// through Fade and FadeAlpha.
    /// </summary>
    public IEnumerator SolidColorTransition(ScreenBehavior screen, Color color, float inTime, float waitTime, float outTime, float completionWaitTime, bool hideUI = false, ScreenBehavior secondaryScreen = null) {
        FadeAlpha = 0f;
        Fade = new Texture2D(1, 1);
        Fade.SetPixel(0, 0, color);
        Fade.Apply();
        while (FadeAlpha < 1) {
            // Each step adds deltaTime/inTime, so the fade takes about inTime seconds. For
            // example, inTime 0.1 with 0.02 s steps reaches 1 in five passes. Overshoot is clamped
            // below, and an inTime of 0 gives an infinite step that ends the loop after one pass.
            FadeAlpha += Time.deltaTime / inTime;
            yield return new WaitForFixedUpdate();
        }
        FadeAlpha = 1;

        Background.SendMessage("HideTransition", SendMessageOptions.DontRequireReceiver);
        UI.Modal = ModalMode.Off;
        RaiseTransitionMidway();
        // Every screen is hidden before the target is shown, so no earlier screen stays active
        // underneath.
        for (int i = 0; i < Screens.Length; i++) {
            ToggleVisibility(Screens[i], false);
        }
        if (secondaryScreen != null) {
            ToggleVisibility(secondaryScreen, true);
        }
        ToggleVisibility(screen, true);
        CurrentScreen = screen;
        UI.Camera.transform.position = Vector3.zero;

        yield return new WaitForSeconds(waitTime);

        while (FadeAlpha > 0) {
            FadeAlpha -= Time.deltaTime / outTime;
            yield return new WaitForFixedUpdate();
        }
        FadeAlpha = 0f;
        // Clearing Fade stops OnGUI from drawing anything until the next fade.
        Fade = null;

        yield return new WaitForSeconds(completionWaitTime);

        RaiseTransitionComplete();
    }

    /// <summary>
    /// Draws the fade texture tinted by FadeAlpha across the whole screen, with a 5-pixel margin
    /// past each edge so no border shows. Nothing is drawn when Fade is null or fully transparent.
    /// </summary>
    private void OnGUI() {
        if (Fade != null && FadeAlpha > 0) {
            GUI.color = new Color(1, 1, 1, FadeAlpha);
            GUI.DrawTexture(new Rect(-5, -5, Screen.width + 10, Screen.height + 10), Fade);
        }
    }
}

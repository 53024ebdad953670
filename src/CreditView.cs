/*
 * Shows a user's credit balance and animates it when the balance changes. ListenForChanges
 * subscribes to the user's OnCreditsChanged event and sets the starting display. Increases are
 * tweened through the CreditValue property, and decreases show at once. PauseUpdates makes it
 * ignore incoming changes, and ResumeUpdates brings the display back in line with the user's
 * current credits.
 */
using UnityEngine;
using Engine;
using ICSharpCode.SharpZipLib.Zip;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;

public class CreditView : MonoBehaviour
{
    public tk2dTextMesh CreditText;
    public GameObject SweepstakesDoggler;
    private double credits = 0;
    private Engine.User TrackedUser { get; set; }
    private bool PauseUpdate { get; set; }

    /// <summary>
    /// HOTween animates this property by the name "CreditValue", and each set rewrites the text.
    /// </summary>
    public double CreditValue
    {
        get
        {
            return credits;
        }
        set
        {
            credits = value;
            CreditText.text = FormatCurrency(value);
        }
    }

    protected Holoville.HOTween.Tweener CreditTween;

    private string FormatCurrency(double amount)
    {
        // Groups thousands and rounds to a whole number, so 1234567.8 shows as "1,234,568".
        return string.Format("{0:#,###0}", amount);
    }

    public void HideSweepstakesDoggler()
    {
        if (SweepstakesDoggler != null)
        { 
            SweepstakesDoggler.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Unsubscribes from any previous user first, so passing null just stops tracking. The display
    /// is set before subscribing.
    /// </summary>
    public void ListenForChanges(User user)
    {
        if (TrackedUser != null)
        {
            TrackedUser.OnCreditsChanged -= OnCreditsChanged;
            TrackedUser = null;
        }

        if (user == null)
        {
            return;
        }

        if (CreditText == null)
        {
            Debug.LogError("Credit TextMesh not setup in CreditView");
            return;
        }

        if (SweepstakesDoggler != null)
        {
            SweepstakesEvent activeSweepstakes = SweepstakesMananger.Instance.GetActiveSweepstakesOrNull();
            if (activeSweepstakes != null && activeSweepstakes.AwardTicketsOnPurchaseData != null)
            {
                SweepstakesDoggler.gameObject.SetActive(true);
            }
            else
            {
                SweepstakesDoggler.gameObject.SetActive(false);
            }
        }

        CreditValue = user.Credits;
        TrackedUser = user;
        TrackedUser.OnCreditsChanged += OnCreditsChanged;
    }

    public void PauseUpdates()
    {
        PauseUpdate = true;
    }

    /// <summary>
    /// Brings the display from its current value to the user's balance, using the same path as a
    /// live change.
    /// </summary>
    public void ResumeUpdates()
    {
        PauseUpdate = false;
        if (TrackedUser.Credits != CreditValue)
        {
            this.OnCreditsChanged(CreditValue, TrackedUser.Credits);
        }
    }

    private void OnCreditsChanged(double oldValue, double newValue)
    {
        if (PauseUpdate)
        {
            return;
        }

        if (CreditTween != null)
        {
            CreditTween.Kill();
            CreditTween = null;
        }

        double diff = newValue - oldValue;

        if (newValue < oldValue)
        {
            CreditValue = newValue;
        }
        else
        {
            // Bigger gains take longer: a gain of 120,000 takes 5 + 2 = 7 seconds, and any gain of
            // 300,000 or more is capped at 10.
            double duration = 5.0 + diff / 60000.0;
            if (duration > 10.0)
            {
                duration = 10.0;
            }

            // The tween starts from the value on screen, not from oldValue, so it continues from
            // wherever an interrupted tween stopped.
            CreditTween = HOTween.To(this, (float)duration, new TweenParms().Prop("CreditValue", new PlugDouble(newValue)).Ease(EaseType.Linear));
        }
    }

    /// <summary>
    /// Called when this object is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        if (TrackedUser != null)
        {
            TrackedUser.OnCreditsChanged -= OnCreditsChanged;
        }
    }
}

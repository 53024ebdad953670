/*
 * Shows a stepper over an ordered list of bets. Init stores the list, the optional formatter and a
 * starting index, wires the up and down buttons and draws the display. Each click moves the index
 * by one inside the list. UpdateDisplay then rewrites the amount and shows each step button only
 * when a further step exists that way. Awake checks the required references, and if any is missing
 * Init returns without wiring anything.
 */
using Engine;
using System;
using System.Collections.Generic;
using UnityEngine;

public class BetAmountView : MonoBehaviour
{
    public tk2dUIItem BetDownButton;
    public tk2dUIItem BetUpButton;
    public tk2dUIItem MaxBetButton;
    public tk2dTextMesh BetAmountTextMesh;
    public GameObject BetDownDisabled;
    public GameObject BetUpDisabled;

    /// <summary>
    /// Set in Awake when a required reference is empty; once set, Init does nothing.
    /// </summary>
    private bool MissingUnityAssignment = false;

    private Func<double, string> CustomBetFormatter { get; set; }
    private List<Bet> BetAmounts { get; set; }
    private int BetIndex { get; set; }


    public void Init(List<Bet> betAmounts, int startingIndex, Func<double, string> betFormatter = null)
    {
        if (MissingUnityAssignment)
        {
            return;
        }

        BetAmounts = betAmounts;
        CustomBetFormatter = betFormatter;

        // An index past the end throws, while a negative one is clamped to the first bet; e.g. 5
        // bets with index -2 start at index 0.
        if (startingIndex >= betAmounts.Count)
        {
            throw new Exception("Starting bet index is greater than the number of bets");
        }
        else if (startingIndex < 0)
        {

            startingIndex = 0;
        }

        BetUpButton.OnClick += OnBetUp;
        BetDownButton.OnClick += OnBetDown;

        BetIndex = startingIndex;
        this.UpdateDisplay();
    }

    public double GetCurrentBetAmount()
    {
        return this.BetAmounts[this.BetIndex].BetAmount;
    }

    private void Awake()
    {
        if (this.BetAmountTextMesh == null)
        {
            Debug.LogError("BetAmountTextMesh not populated for BetAmountView");
            this.MissingUnityAssignment = true;
        }

        if (this.BetUpButton == null)
        {
            Debug.LogError("BetUpButton not populated for BetAmountView");
            this.MissingUnityAssignment = true;
        }

        if (this.BetDownButton == null)
        {
            Debug.LogError("BetDownButton not populated for BetAmountView");
            this.MissingUnityAssignment = true;
        }
    }

    private void OnBetDown()
    {
        TryIncrementBet(-1);
    }

    private void OnBetUp()
    {
        TryIncrementBet(1);
    }

    private void TryIncrementBet(int direction)
    {
        var newBetIndex = this.BetIndex + direction;
        var availableBetsCount = BetAmounts.Count;

        // Steps past either end are ignored, keeping the index within 0 to Count-1; e.g. at index
        // 0 a down click does nothing.
        if (newBetIndex < 0 || newBetIndex >= availableBetsCount)
        {
            return;
        }

        this.BetIndex = newBetIndex;
        this.UpdateDisplay();
    }

    private void UpdateDisplay()
    {
        this.FormatBetAmountDisplay(this.GetCurrentBetAmount());
        // Up shows only below the last index and down only above 0, so with a single bet both are
        // hidden.
        this.AllowBetIncrease(this.BetIndex < this.BetAmounts.Count - 1);
        this.AllowBetDecrease(this.BetIndex > 0);
    }

    private void FormatBetAmountDisplay(double amount)
    {
        string formatted = null;
        // Without a custom formatter, the amount goes through the shared credit format with no
        // decimals.
        if (this.CustomBetFormatter == null)
        {
            formatted = Util.CreditFormat(amount, false, false, Util.DecimalFormat.NoDecimals);
        }
        else
        {
            formatted = this.CustomBetFormatter(amount);
        }

        this.BetAmountTextMesh.text = formatted;
    }

    private void AllowBetIncrease(bool value)
    {
        // The live button and its optional disabled graphic are always toggled opposite each
        // other.
        this.BetUpButton.gameObject.SetActive(value);
        if (BetUpDisabled != null)
        {
            BetUpDisabled.SetActive(!value);
        }
    }

    private void AllowBetDecrease(bool value)
    {
        this.BetDownButton.gameObject.SetActive(value);
        if (BetDownDisabled != null)
        {
            BetDownDisabled.SetActive(!value);
        }
    }

    public void AllowBetChanges(bool allowed)
    {
        // Disallowing hides both steps outright; allowing recomputes them from the current index
        // instead of showing both, so an end of the list stays blocked.
        if (!allowed)
        {
            this.AllowBetIncrease(allowed);
            this.AllowBetDecrease(allowed);
        }
        else
        {
            this.UpdateDisplay();
        }
    }
}

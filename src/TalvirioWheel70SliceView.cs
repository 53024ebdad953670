/*
 * Shows a slice's credit value as a number plus a K or M suffix and scales both texts. It also
 * toggles the highlight and win objects by slice state.
 */
using System;
using UnityEngine;

public class TalvirioWheel70SliceView : MonoBehaviour
{
    public float SizeInDegrees;
    public tk2dTextMesh NumberText;
    public tk2dTextMesh DenomText;
    public Vector3 PreferredNumberScale;
    public Vector3 ReducedNumberScale;
    public Vector3 SmallDenomScale;
    public Vector3 LargeDenomScale;
    public GameObject HighlightObject;
    public GameObject WinObject;

    /// <summary>
    /// For example, 250000 gives "K" and "250", and three characters uses the reduced scale. 50000
    /// gives "50" at the preferred scale, 1500000 gives "M" and "1.5", and values below 1000 still
    /// use K, so 500 shows "0.5". Values of one billion or more throw.
    /// </summary>
    public void SetCreditValue(double value)
    {
        // Returns quietly when either text mesh is unassigned.
        if (this.DenomText == null || this.NumberText == null)
        {
            return;
        }
        
        var denomText = this.GetDenominationFor(value);
        var numberText = this.GetNumberFor(value, denomText).ToString();

        this.DenomText.text = denomText;
        this.NumberText.text = numberText;

        // GetDenomScaleFor switches on DenomText.text rather than its argument, so the text must
        // be set before the scale.
        this.DenomText.scale = this.GetDenomScaleFor(denomText);
        this.NumberText.scale = this.GetNumberScaleFor(numberText);
    }

    /// <summary>
    /// Any state other than Highlighted or Glowing turns both objects off.
    /// </summary>
    public void SetState(TalvirioWheel70SliceState state)
    {
        if (this.HighlightObject != null)
        {
            this.HighlightObject.SetActive(state == TalvirioWheel70SliceState.Highlighted);
        }
        if (this.WinObject != null)
        {
            this.WinObject.SetActive(state == TalvirioWheel70SliceState.Glowing);
        }
    }

    private string GetDenominationFor(double creditValue)
    {
        if (creditValue < 1000000)
        {
            return "K";
        }
        if (creditValue < 1000000000)
        {
            return "M";
        }

        throw new ArgumentException("Credit values greater or equal to 1 billion are not supported");
    }

    private double GetNumberFor(double creditValue, string denomText)
    {
        switch (denomText)
        {
            case "K":
                return creditValue/1000;
            case "M":
                return creditValue/1000000;
            default:
                throw new ArgumentException("Unsupported denomination " + denomText);
        }
    }

    private Vector3 GetNumberScaleFor(string numberText)
    {
        // The length counts digits and the decimal point, so "1.5" and "250" both get the reduced
        // scale.
        if (numberText.Length < 3)
        {
            return this.PreferredNumberScale;
        }
        return this.ReducedNumberScale;
    }

    private Vector3 GetDenomScaleFor(string denomText)
    {
        switch (this.DenomText.text)
        {
            case "K":
                return this.SmallDenomScale;
            case "M":
                return this.LargeDenomScale;
            default:
                throw new ArgumentException("Unsupported denomination " + denomText);
        }
    }
}

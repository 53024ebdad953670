/*
 * Lays out a wheel's slices as text labels around a centre and spins the wheel sprite so that it
 * stops at a chosen slice. PopulateWheel must run first: it stores the slice list and the radians
 * per unit of SliceSize, which SpinWheel and CalculateWhereToStopSpinning then read. SpinWheel
 * tweens the sprite with HOTween from the stored angle to an absolute target angle plus whole
 * extra turns. When the tween completes it snaps the sprite to that target and keeps the angle
 * modulo one turn for the next spin.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Engine;

public class SpinningWheel :
MonoBehaviour
{
    public const float TwoPi = 2 * Mathf.PI;

    public tk2dSprite WheelSprite;
    public GameObject TextLayer;

    public float SpinDuration = 5f;
    public int SpinsBeforeStopping = 3;
    public float SymbolDistance;

    public tk2dFont WheelTextFont;
    public float FontScale;
    public float FontLineSpacing;
    public float FontSpacing;

    public bool IsSideways;
    public bool Rotate90;
    public bool RotateMinus90;


    public bool StartsBetweenSlices;
    /// <summary>
    /// Sign of the extra turns: 1 subtracts them from the end angle and -1 adds them.
    /// </summary>
    public int Direction;
    private List<SpinningWheelSlice> m_wheelSlices;
    private List<tk2dTextMesh> m_wheelText;

    /// <summary>
    /// Radians per unit of SliceSize, so a slice of size 2 spans twice the angle of a slice of size
    /// 1.
    /// </summary>
    private float m_wheelSliceRads;
    private bool m_isSpinning;
    private bool m_isSlowing;
    /// <summary>
    /// Wheel angle after the last finished spin, reduced to less than one turn. C# % keeps the
    /// sign, so it can be negative.
    /// </summary>
    private float m_rotationInRadians;
    private float m_whenToStopSpinning;
    private float m_endPos;
    public void PopulateWheel(List<SpinningWheelSlice> wheelSlices)
    {
        m_wheelSlices = wheelSlices;

        m_wheelText = new List<tk2dTextMesh>();

        float totalX = 0f;
        foreach (SpinningWheelSlice wheelSlice in wheelSlices)
        {
            totalX += (float)wheelSlice.SliceSize;
        }

        // With sizes 1, 2 and 1, totalX is 4 and each unit spans π/2. A total of zero gives an
        // infinite value here.
        m_wheelSliceRads = TwoPi / totalX;
        var halfSliceRads = m_wheelSliceRads / 2;

        // Starting at -1 places each label's centre half a unit before its cumulative end. Example
        // with sizes 1, 2 and 1: slice 0 sits at 0 and slice 1 at (2 - 0.5) units, which is 1.5 ×
        // π/2.
        double cumulativeXX = -1;
        for (int index = 0; index < wheelSlices.Count; index++)
        {
            cumulativeXX += wheelSlices[index].SliceSize;
            var textObj = new GameObject();
            textObj.transform.position = Vector3.zero;
            textObj.transform.rotation = Quaternion.identity;
            textObj.transform.localScale = new Vector3(1, 1, 1);
            textObj.AddComponent<tk2dTextMesh>();
            tk2dTextMesh text = textObj.GetComponent<tk2dTextMesh>();
            text.font = WheelTextFont.data;
            text.maxChars = 20;
            text.scale = new Vector3(FontScale, FontScale, FontScale);
            text.LineSpacing = FontLineSpacing;
            text.Spacing = FontSpacing;
            text.anchor = TextAnchor.UpperCenter;
            textObj.transform.parent = TextLayer.transform;
            textObj.transform.localScale = new Vector3(1, 1, 1);
            m_wheelText.Add(text);

            float sliceSize = (float)wheelSlices[index].SliceSize;
            float rotationInRadians = ((float)cumulativeXX - (sliceSize - 1) / 2f) * m_wheelSliceRads;

            if (StartsBetweenSlices)
            {
                rotationInRadians += halfSliceRads;
            }

            // The angle runs clockwise from the top (+Y) at radius SymbolDistance. The small
            // negative z puts the text just in front of its layer.
            m_wheelText[index].transform.localPosition = new Vector3(SymbolDistance * Mathf.Sin(rotationInRadians),
                                                                     SymbolDistance * Mathf.Cos(rotationInRadians),
                                                                     -0.0001f);
            // Turning by minus the angle makes each label point outward along its radius.
            m_wheelText[index].transform.localRotation =
                Quaternion.AngleAxis((-rotationInRadians * Mathf.Rad2Deg), Vector3.forward);
            var orgText = wheelSlices[index].GetText();
            if (IsSideways)
            {
                // Puts each character on its own line. An empty text throws at orgText[0].
                var newText = string.Empty;
                newText += orgText[0];
                for (int charIndex = 1; charIndex < orgText.Length; charIndex++)
                {
                    newText += "\n";
                    newText += orgText[charIndex];
                }

                m_wheelText[index].text = newText;
            }
            else
            {
                m_wheelText[index].text = orgText;
                if (Rotate90) {
                    m_wheelText[index].transform.RotateAround(m_wheelText[index].transform.position
                                                              ,new Vector3(0, 0, 1)
                                                              , -90);
                } else if (RotateMinus90) {
                    // This branch alone re-centres the anchor before the turn.
                    text.anchor = TextAnchor.MiddleCenter;
                    m_wheelText[index].transform.RotateAround(m_wheelText[index].transform.position
                                                              ,new Vector3(0, 0, 1)
                                                              , 90);
                }
            }
            // TextColor must hold four colon-separated numbers (red:green:blue:alpha) on a 0–255
            // scale, parsed with '.' as the decimal point. Fewer parts or a non-number throws.
            var colorString = wheelSlices[index].TextColor;
            string[] colors = colorString.Split(new[] { ':' });
            float red = float.Parse(colors[0],CultureInfo.InvariantCulture.NumberFormat);
            float green = float.Parse(colors[1],CultureInfo.InvariantCulture.NumberFormat);
            float blue = float.Parse(colors[2],CultureInfo.InvariantCulture.NumberFormat);
            float alpha = float.Parse(colors[3],CultureInfo.InvariantCulture.NumberFormat);
            m_wheelText[index].color = new Color(red / 255, green / 255, blue / 255, alpha / 255);


        }
    }

    public void ResetWheel()
    {
        m_isSpinning = false;
        m_rotationInRadians = 0;
        // Sets only the stored angle and the sprite. A tween that is already running is not
        // stopped.
        WheelSprite.transform.localRotation = Quaternion.AngleAxis((m_rotationInRadians * Mathf.Rad2Deg), Vector3.forward);
    }

    public int GetWheelTextCount()
    {
        return m_wheelText.Count;
    }

    public tk2dTextMesh GetWheelTextMesh(int index)
    {
        return m_wheelText[index];
    }

    public bool IsWheelSpinning()
    {
        return m_isSpinning;
    }

    public void SpinWheel(int stopIndex, Action onComplete = null)
    {
        m_endPos = CalculateWhereToStopSpinning(m_rotationInRadians, stopIndex);
        // Add a number of full circle spins
        m_endPos += SpinsBeforeStopping * TwoPi * -Direction;

        m_isSpinning = true;

        // The tween is relative (the true argument), so it turns the sprite by the difference
        // between the end angle and the stored angle, in degrees.
        HOTween.To(WheelSprite.transform,
            SpinDuration,
            new TweenParms()
                .Prop(
                    "localRotation",
                    new Vector3(0, 0, (m_endPos - m_rotationInRadians) * Mathf.Rad2Deg),
                    true
                    )
                .Ease(EaseType.EaseInOutQuad)
                .OnComplete(() =>
                {
                    m_isSpinning = false;
                    // ensures that the rotation is rounded to a valid slice
                    WheelSprite.transform.localRotation = Quaternion.AngleAxis((m_endPos * Mathf.Rad2Deg), Vector3.forward);
                    // Snapping to m_endPos and then reducing it keeps the next spin's start within
                    // one turn.
                    m_rotationInRadians = m_endPos % TwoPi;
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                })
        );
    }

    /// <summary>
    /// Returns an absolute angle for slice endIndex. It sums the sizes of the slices before it and
    /// adds half of its own size. Example with sizes 1, 2 and 1 and endIndex 1: (1 + 1) × π/2 is π,
    /// plus π/4 when StartsBetweenSlices is false, giving 1.25π. An index outside the list throws.
    /// </summary>
    private float CalculateWhereToStopSpinning(float currentRotationInRadians, int endIndex)
    {
        double cumulativeXX = 0;
        for (int iX = 0; iX < endIndex; iX++)
        {
            cumulativeXX += m_wheelSlices[iX].SliceSize;
        }

        float sliceSize = (float)m_wheelSlices[endIndex].SliceSize;
        float endPosition = ((float)cumulativeXX + sliceSize / 2f) * m_wheelSliceRads;

        if (StartsBetweenSlices == false)
        {
            endPosition += (m_wheelSliceRads / 2);
        }

        return endPosition;
    }
}

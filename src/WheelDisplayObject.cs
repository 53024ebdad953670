/*
 * Wheel result slot that toggles its text background and shows a zero-based spin number as
 * one-based text, plus an optional multiplier. SetValue reveals the value text, and Spin and Stop
 * toggle the optional background.
 */
using UnityEngine;

public class WheelDisplayObject : MonoBehaviour
{
    public GameObject TextBackground;
    public GameObject Background;
    public tk2dTextMesh SpinNumber;
    public tk2dTextMesh Text;
    public tk2dTextMesh Multiplier;

    public void Activate(int spinNumber, int mult)
    {
        TextBackground.SetActive(true);
        if (Multiplier != null)
        {
            // A multiplier of 1 hides the label; any other value shows text such as "x3".
            if (mult == 1)
            {
                Multiplier.gameObject.SetActive(false);
            }
            else
            {
                Multiplier.text = "x" + mult.ToString();
            }
        }

        if (SpinNumber != null)
        {
            // spinNumber is zero-based, so 0 displays "SPIN 1".
            SpinNumber.text = "SPIN " + (spinNumber + 1).ToString();
        }
    }

    public void Deactivate()
    {
        TextBackground.SetActive(false);
    }

    public void SetValue(string val)
    {
        Text.gameObject.SetActive(true);
        Text.text = val;
    }

    public void Spin()
    {
        if (Background != null)
        {
            Background.SetActive(true);
        }
    }

    public void Stop()
    {
        if (Background != null)
        {
            Background.SetActive(false);
        }
    }
}

/*
 * Sets a wedge's label and shows it, hiding the plus sign only on wedge 0.
 */
using UnityEngine;

public class WheelWedge : MonoBehaviour
{
    public tk2dTextMesh WedgeText;
    public GameObject Wedge;
    public GameObject plusSign;

    public void SetText(string val, int wedgeIndex)
    {
        WedgeText.text = val;
        if (wedgeIndex == 0)
        {
            plusSign.SetActive(false);
        }
        Wedge.SetActive(true);
    }
}

using UnityEngine;

/// <summary>
/// The win amount that flies from the win display to the credits: its text, and the trail it
/// flies with (a turbo one in turbo spin).
/// </summary>
public class WinAmountSymbol : MonoBehaviour
{
    public tk2dTextMesh TextField;
    public GameObject Trail;
    public GameObject TurboTrail;

    public tk2dTextMesh GetTextField()
    {
        return TextField;
    }

    /// <summary>
    /// Shows the text fully again and the trail for the spin speed.
    /// </summary>
    public void Init(bool turbo)
    {
        if (TextField != null)
        {
            Color color = TextField.color;
            TextField.color = new Color(color.r, color.g, color.b, 1f);
            TextField.Commit();
        }
        if (Trail != null)
        {
            Trail.SetActive(!turbo || TurboTrail == null);
        }
        if (TurboTrail != null)
        {
            TurboTrail.SetActive(turbo);
        }
    }
}

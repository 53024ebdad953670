using UnityEngine;

/// <summary>
/// A counter shown over a scatter symbol on the reels.
/// </summary>
public class SymbolCounterVFX : MonoBehaviour
{
    public tk2dTextMesh CounterText;

    public void SetCounterValue(int count)
    {
        if (CounterText != null)
        {
            CounterText.text = count.ToString();
            CounterText.Commit();
        }
    }
}

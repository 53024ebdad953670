using System.Collections;
using UnityEngine;

/// <summary>
/// Shows the multiplier a random wild gives the spin's wins: StartDelay after the reels stop it
/// appears, and EndDelay later it goes.
/// </summary>
public class RandomWildMultiplierFeatureView : MonoBehaviour
{
    public float StartDelay = 0.5f;
    public float EndDelay = 2f;
    public GameObject MultiplierObject;
    public tk2dTextMesh MultiplierText;

    private const float SkippedDelay = 2f;

    public int Multiplier { get; set; }

    public virtual void Activate()
    {
        if (MultiplierText != null)
        {
            MultiplierText.text = "x" + Multiplier;
            MultiplierText.Commit();
        }
        if (MultiplierObject != null)
        {
            MultiplierObject.SetActive(true);
        }
    }

    /// <summary>
    /// Shows the multiplier, then hides it after EndDelay (2 s when skipped).
    /// </summary>
    public void StartDeactivate(bool isSkipped)
    {
        StartCoroutine(Deactivate(isSkipped));
    }

    private IEnumerator Deactivate(bool isSkipped)
    {
        Activate();
        yield return new WaitForSeconds(isSkipped ? SkippedDelay : EndDelay);
        if (MultiplierObject != null)
        {
            MultiplierObject.SetActive(false);
        }
    }
}

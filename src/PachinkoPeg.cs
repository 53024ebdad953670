using UnityEngine;

/// <summary>
/// A peg of the pachinko board; one with a Multiplier above 1 multiplies what a ball hitting it
/// pays.
/// </summary>
public class PachinkoPeg : MonoBehaviour
{
    public int Multiplier = 1;
    public GameObject HitEffectPrefab;

    public void Hit()
    {
        PachinkoHitSound sound = GetComponent<PachinkoHitSound>();
        if (sound != null)
        {
            sound.Hit();
        }
        if (HitEffectPrefab != null)
        {
            Instantiate(HitEffectPrefab, transform.position, Quaternion.identity);
        }
    }
}

using UnityEngine;

/// <summary>
/// A bucket at the bottom of the pachinko board: Index is its prize in the machine's config.
/// </summary>
public class PachinkoBucketArea : MonoBehaviour
{
    public int Index;
}

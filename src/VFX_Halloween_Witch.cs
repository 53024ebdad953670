using System.Linq;
using Engine;
using UnityEngine;

/// <summary>
/// The witch that flies over the reels when wilds appear: PlayAnimation plays it for a spin that
/// shows wilds and returns how long it lasts (0 when it does not play).
/// </summary>
public class VFX_Halloween_Witch : MonoBehaviour
{
    public GameObject WitchPrefab;
    public float AnimationTime = 2f;

    public float PlayAnimation(Spin spin)
    {
        MachineSymbols symbols = spin.Result.MachineSymbols;
        if (WitchPrefab == null || symbols == null || !symbols.Any(reel => reel.Any(s => s != null && s.IsWild())))
        {
            return 0f;
        }
        GameObject witch = WitchPrefab.InstantiateOnParent(transform);
        Destroy(witch, AnimationTime);
        return AnimationTime;
    }
}

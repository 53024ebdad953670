/*
 * Flies this object in from off-screen to a target position on a curved path, then destroys it.
 */
using UnityEngine;
using Holoville.HOTween;

public class SwapAnimationDoober : MonoBehaviour
{
    private float xpos = 0;
    private float ypos = 0;
    private float zpos = 0;

    /// <summary>
    /// Each setter writes one axis straight into the world position, so HOTween, which tweens these
    /// properties by name, moves the object.
    /// </summary>
    public float XPos { get { return xpos; } set { xpos = value; Vector3 cur = transform.position; cur.x = xpos; transform.position = cur; } }
    public float YPos { get { return ypos; } set { ypos = value; Vector3 cur = transform.position; cur.y = ypos; transform.position = cur; } }
    public float ZPos { get { return zpos; } set { zpos = value; Vector3 cur = transform.position; cur.z = zpos; transform.position = cur; } }

    public virtual void SetTarget(Vector3 pos)
    {
        // The start point is on the side opposite the target: a target x of 200 starts at -550,
        // and a negative target x also mirrors the object horizontally.
        float x = pos.x >= 0f ? -550f : 550f;
        if (pos.x < 0f) transform.localScale = new Vector3(-1f, 1f, 1f);
        float y = pos.y >= 0f ? -550f : 550f;

        XPos = x;
        YPos = y;
        ZPos = pos.z - 600;

        transform.localRotation = Quaternion.Euler(0f, 0f, 0f);

        // Both 1.5 s tweens run together, linear on x and z but eased on y, which bends the path;
        // only this first one destroys the object when it ends.
        HOTween.To(this, 1.5f, new TweenParms().Prop("XPos", pos.x).Prop("ZPos", pos.z).Ease(EaseType.Linear).OnComplete(() => { Destroy(gameObject); }));
        HOTween.To(this, 1.5f, new TweenParms().Prop("YPos", pos.y).Ease(EaseType.EaseInOutQuad));
    }
}

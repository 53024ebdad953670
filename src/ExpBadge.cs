/*
 * Shows a multiplier badge that pops in from zero to its scene scale over half a second, and Init
 * sets its text, so 3 becomes "3X".
 */
using UnityEngine;

public class ExpBadge : MonoBehaviour {

    public tk2dTextMesh Multiplier;

    private void Start()
    {
        Vector3 scale = transform.localScale;
        transform.localScale = Vector3.zero;
        Holoville.HOTween.HOTween.To(transform, 0.5f, new Holoville.HOTween.TweenParms().Prop("localScale", scale));
    }

    public void Init(double multiplier)
    {
        Multiplier.text = string.Format("{0}X", multiplier); 
    }
}

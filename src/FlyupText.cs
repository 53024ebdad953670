/*
 * Floating text that rises, fades and destroys itself once Fire places it. Fire picks one of three
 * tween sets: SmallMode, then HourlyMode, otherwise a default. Tweens drive the Fade property,
 * which writes alpha into the child text mesh.
 */
using UnityEngine;
using Holoville.HOTween;

public class FlyupText : MonoBehaviour 
{
    private tk2dTextMesh txtMesh;
    public bool SmallMode;
    public bool HourlyMode;

    private float fade;
    /// <summary>
    /// The tk2d text mesh needs Commit before a colour change shows. If Awake found no mesh, only
    /// the field changes.
    /// </summary>
    public float Fade
    {
        get
        {
            return fade;
        }
        set
        {
            fade = value;
            if (txtMesh != null)
            {
                txtMesh.color = new Color(txtMesh.color.r, txtMesh.color.g, txtMesh.color.b, fade);
                txtMesh.Commit();
            }
        }
    }
    
    void Awake () 
    {
        txtMesh = gameObject.GetComponentInChildren<tk2dTextMesh>();
    }

    public void Fire(string text, Vector3 pos)
    {
        // Only the backing field is reset here, so the mesh keeps its current alpha until a fade
        // tween writes it.
        fade = 1;
        txtMesh.text = text;
        txtMesh.Commit();
        transform.position = pos;

        if (SmallMode)
        {
            HOTween.To(transform, 2f, new TweenParms().Prop("position", new Vector3(0f, 5f, 0f), true));
            txtMesh.scale = new Vector3(0.3f, 0.3f, 0.3f);
            HOTween.To(this, 2f, new TweenParms()
                .Prop("Fade", 0)
                .OnComplete(delegate()
                {
                    Destroy(gameObject);
                }));
        }
        else if (HourlyMode)
        {
            // The rise and the lifetime both last 1.5 s. The scale grows by 0.5 per axis over the
            // first 0.75 s, then the fade takes the remaining 0.75 s and ends as the object is
            // destroyed.
            HOTween.To(transform, 1.5f, new TweenParms().Prop("position", new Vector3(0f, 20f, 0f), true).OnComplete(delegate()
            {
                Destroy(gameObject);
            }));
            HOTween.To(transform, 0.75f, new TweenParms().Prop("localScale", new Vector3(.5f, .5f, .5f), true).OnComplete(delegate()
            {
                HOTween.To(this, 0.75f, new TweenParms().Prop("Fade", 0));
            }));
        }
        else
        {
            HOTween.To(transform, 2f, new TweenParms().Prop("position", new Vector3(0f, 50f, 0f), true));
            HOTween.To(this, 2f, new TweenParms()
                .Prop("Fade", 0)
                .OnComplete(delegate()
                {
                    Destroy(gameObject);
                }));
        }
    }
}

/*
 * Shows a colored GUITexture overlay for a timed window. Start finds a GUITexture on this object
 * or builds one on a new object, then schedules BeginFade at startTimeSeconds and EndFade
 * durationSeconds later. In between, Update eases the color from fromColor toward toColor. EndFade
 * hides the overlay and destroys any object Start created.
 */
using UnityEngine;

public class ScreenFade : MonoBehaviour
{
    public float startTimeSeconds;
    public float durationSeconds;
    public Color fromColor;
    public Color toColor;

    private bool IsFading;
    private GameObject FadeObject;
    private GUITexture fadeTexture;

    private void Start()
    {
        if (this.GetComponent<GUITexture>() == null)
        {
            this.FadeObject = new GameObject("ScreenFade");
            var fade = this.FadeObject.AddComponent<GUITexture>();

            // A single white pixel lets the GUITexture color alone decide the tint drawn.
            var tex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
            tex.SetPixel(0, 0, Color.white);
            tex.Apply();

            fade.texture = tex;

            this.fadeTexture = fade;
        }
        else
        {
            this.fadeTexture = this.GetComponent<GUITexture>();
        }
        this.fadeTexture.enabled = false;
        this.Invoke("BeginFade", this.startTimeSeconds);
        this.Invoke("EndFade", this.startTimeSeconds + this.durationSeconds);
    }

    private void Update()
    {
        if (!this.IsFading)
        {
            return;
        }
        // Each frame closes a fraction deltaTime * (start + duration) of the remaining gap, so the
        // color approaches toColor ever more slowly. With start 1 and duration 2 at 60 frames per
        // second, 5 percent of the gap closes per frame.
        this.fadeTexture.color = Color.Lerp(this.fadeTexture.color, this.toColor, Time.deltaTime * (this.startTimeSeconds + this.durationSeconds));
    }

    private void BeginFade()
    {
        this.IsFading = true;
        var rect = this.fadeTexture.pixelInset;
        // Only the inset's x and y move, to the screen centre, while its width and height are
        // kept.
        rect.x = Screen.width / 2;
        rect.y = Screen.height / 2;
       
        this.fadeTexture.pixelInset = rect;
        this.fadeTexture.color = this.fromColor;
        this.fadeTexture.enabled = true;
    }

    private void EndFade()
    {
        this.IsFading = false;
        this.fadeTexture.color = Color.clear;
        this.fadeTexture.enabled = false;
        // FadeObject is set only when Start created it, so a GUITexture found on this object is
        // hidden but kept.
        if (this.FadeObject != null)
        {
            Destroy(this.FadeObject);
        }
    }
}

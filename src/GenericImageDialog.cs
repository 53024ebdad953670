/*
 * Shows a single caller-supplied image with two buttons that both just close the dialog. Start
 * attaches the button handlers and plays the scale-in tween. Init builds a one-sprite collection
 * from the texture and shows it, and Close detaches the handlers before closing the base view.
 */
using Holoville.HOTween;
using UnityEngine;

public class GenericImageDialog : DialogView
{
    public tk2dUIItem ActionButton;
    public tk2dUIItem CloseButton;
    public tk2dSprite EventImage;

    void Start()
    {
        if (ActionButton != null)
        {
            ActionButton.OnClick += ActionButton_OnClick;
        }

        if (CloseButton != null)
        {
            CloseButton.OnClick += CloseButton_OnClick;
        }

        Vector3 finalScale = this.transform.localScale;
        this.transform.localScale = Vector3.zero;
        HOTween.To(this.transform, 0.5f, new TweenParms().Prop("localScale", finalScale));
    }

    public void Init(Texture2D eventImage)
    {
        // The whole texture becomes one sprite named Image, anchored at its centre, at two pixels
        // per meter.
        tk2dSpriteCollectionData title = tk2dSpriteCollectionData.CreateFromTexture(eventImage, tk2dSpriteCollectionSize.PixelsPerMeter(2f),new string[]{"Image"},new Rect[]{new Rect(0f,0f,eventImage.width,eventImage.height)}, new Vector2[]{ new Vector2(eventImage.width/2f, eventImage.height/2f)});
        
        EventImage.SetSprite(title, "Image");
        EventImage.SortingOrder = 2;
        EventImage.gameObject.SetActive(true);
    }

    void CloseButton_OnClick()
    {
        Close();
    }

    void ActionButton_OnClick()
    {
        Close();
    }

    public override void Open()
    {
        base.Open();
    }

    public override void Close()
    {
        ActionButton.OnClick -= ActionButton_OnClick;
        CloseButton.OnClick -= CloseButton_OnClick;
        base.Close();
    }
}

/*
 * Dialog that resizes its background to fit the body text and shifts the title, body and button to
 * match. Init swaps in the text, commits both meshes so their renderer bounds are current,
 * converts the measured world heights into sprite dimension units, and sets the background height
 * from padding, title offset and content. The action button closes the dialog, runs the stored
 * action and then clears it.
 */
using UnityEngine;

using System;

public class MachineLockDialog : DialogView
{
    public tk2dSlicedSprite Background;
    public tk2dTextMesh TitleText;
    public tk2dTextMesh BodyText;
    public tk2dUIItem ActionButton;

    private Action ClickAction;
    private bool CloseOnAction;

    private float DefaultWidth = 583f;
    private float DefaultHeight = 250f;
    private float TitleOffset = 20f;
    private float PaddingHeight = 150f;


    private void Start()
    {
        ActionButton.OnClick += ActionButton_Click;
    }

    public void Init(string text)
    {
        var originalHeight = PaddingHeight;
        var shrinkHeight = 0f;

        // Measured before the new text is assigned, so bodyHeight minus this value below is how
        // much the text grew.
        var initialTextHeight = BodyText.GetComponent<Renderer>().bounds.size.y;
        BodyText.text = text;

        shrinkHeight += TitleOffset;

        // Commit rebuilds the meshes now, so the bounds read below reflect the new text.
        TitleText.Commit();
        BodyText.Commit();

        // Setting a known 100 by 100 size and measuring its rendered size gives the ratio of
        // sprite units to world size. Example: if 100 units render 2 world units tall, the
        // constant is 50, and text 1 world unit tall needs 50 units.
        Background.dimensions = new Vector2(100f, 100f);
        float bgWidth = Background.GetComponent<Renderer>().bounds.size.x;
        float widthConstant = Background.dimensions.x / bgWidth;
        float bgHeight = Background.GetComponent<Renderer>().bounds.size.y;
        float heightConstant = Background.dimensions.x / bgHeight;

        float titleHeight = TitleText.GetComponent<Renderer>().bounds.size.y;
        float bodyHeight = BodyText.GetComponent<Renderer>().bounds.size.y;
        float contentHeight = (titleHeight + bodyHeight) * heightConstant;
        // Example: padding 150, title offset 20 and content 80 give a background height of 250.
        float newHeight = originalHeight + shrinkHeight + contentHeight;

        Background.dimensions = new Vector2(DefaultWidth, newHeight);

        // Half of the body's growth plus the title height, in world units. It is divided by
        // lossyScale below so the world shift becomes a local offset.
        float textHeightDiffSmall = (bodyHeight - initialTextHeight) * 0.5f + titleHeight;
        float textHeightDiffLarge = (bodyHeight - initialTextHeight) * 0.5f + titleHeight;

        TitleText.transform.localPosition = new Vector3(TitleText.transform.localPosition.x,
            TitleText.transform.localPosition.y + textHeightDiffSmall * (1f / TitleText.transform.lossyScale.y),
            TitleText.transform.localPosition.z);

        // The body moves down by the title offset in local units, with no scale conversion.
        BodyText.transform.localPosition = new Vector3(BodyText.transform.localPosition.x,
            BodyText.transform.localPosition.y - shrinkHeight,
            BodyText.transform.localPosition.z);

        ActionButton.transform.localPosition = new Vector3(ActionButton.transform.localPosition.x,
            ActionButton.transform.localPosition.y - textHeightDiffLarge * (1f / ActionButton.transform.lossyScale.y),
            ActionButton.transform.localPosition.z);
    }

    //--------------------
    // Private Methods
    //--------------------
    //Event Handlers
    private void ActionButton_Click()
    {
        Trigger(ClickAction, true);
    }
    //internal general event handler
    private void Trigger(Action action, bool actionClick, bool close = true)
    {
        if (close)
        {
            Close();
        }
        if (action != null)
        {
            action();
        }

        ClickAction = null;
    }
}

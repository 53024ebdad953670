/*
 * Builds a message dialog with a title and a body, in either a single-action layout or a
 * two-choice layout, and sizes its sliced background to fit the text. Both Init overloads choose
 * which buttons show and then call InitInternal. InitInternal measures the committed text meshes
 * and moves the title, body and buttons by offsets from their scene positions. After layout, Init
 * stores the callbacks that the click handlers pass to Trigger, which closes the dialog first when
 * asked and then runs the callback.
 */
using System;
using Holoville.HOTween;
using UnityEngine;

public class GenericDialog : DialogView
{
    public tk2dSlicedSprite Background;
    public tk2dSlicedSprite Background2;
    public tk2dTextMesh TitleText;
    public tk2dTextMesh BodyText;
    public tk2dUIItem ActionButton;
    public tk2dUIItem LeftButton;
    public tk2dUIItem RightButton;
    public tk2dUIItem XButton;

    /// <summary>
    /// When set, the body text wraps at WideTextWidth and both backgrounds use WideWidth instead of
    /// DefaultWidth.
    /// </summary>
    public bool Wide;

    float DefaultWidth = 580f;
    float WideWidth = 850f;
    int WideTextWidth = 20000;

    /// <summary>
    /// Callbacks are combined with +=, so each Init call adds to whatever was stored before rather
    /// than replacing it.
    /// </summary>
    private System.Action ClickAction;
    private System.Action ClickLeft;
    private System.Action ClickRight;
    /// <summary>
    /// Chosen per Init call; the X button ignores it and closes regardless.
    /// </summary>
    private bool CloseOnAction;
    /// <summary>
    /// A value of zero for these offsets means use the defaults set in InitInternal, 20 and 150;
    /// ExtraBottomHeight has no default.
    /// </summary>
    public float TitleOffset;
    public float PaddingHeight;
    public float ExtraBottomHeight;
    
    
    void Start()
    {
        XButton.OnClick += XButton_Click;
        ActionButton.OnClick += ActionButton_Click;
        LeftButton.OnClick += LeftButton_Click;
        RightButton.OnClick += RightButton_Click;
    }

    public void Init(string title, string text, System.Action onAction, bool showXButton = false, bool closeOnAction = true)
    {
        if (LeftButton != null && LeftButton.gameObject != null)
        {
            LeftButton.gameObject.SetActive(false);
        }
        if (RightButton != null && RightButton.gameObject != null)
        {
            RightButton.gameObject.SetActive(false);
        }
        InitInternal(title, text);

        if (onAction != null)
        {
            ClickAction += onAction;
        }
        // The X button shows only when requested; ActionButton is left in whatever active state
        // the scene gave it.
        XButton.gameObject.SetActive(showXButton);
        CloseOnAction = closeOnAction;
    }

    /// <summary>
    /// Hides the X and Action buttons and shows Left and Right with their labels; a null label
    /// keeps the text already on the button.
    /// </summary>
    public void Init(string title, string text, System.Action leftOption, System.Action rightOption, string leftLabel = "OK", string rightLabel = "Close", bool closeOnAction = true)
    {
        if (LeftButton != null && LeftButton.gameObject != null)
        {
            LeftButton.gameObject.SetActive(true);
            tk2dTextMesh txt = LeftButton.gameObject.GetComponentInChildren<tk2dTextMesh>();
            if (txt != null && leftLabel != null)
            {
                txt.text = leftLabel;
            }
        }
        if (RightButton != null && RightButton.gameObject != null)
        {
            RightButton.gameObject.SetActive(true);
            tk2dTextMesh txt = RightButton.gameObject.GetComponentInChildren<tk2dTextMesh>();
            if (txt != null && rightLabel != null)
            {
                txt.text = rightLabel;
            }
        }
        if (XButton != null && XButton.gameObject != null)
        {
            XButton.gameObject.SetActive(false);
        }
        if (ActionButton != null && ActionButton.gameObject != null)
        {
            ActionButton.gameObject.SetActive(false);
        } 
        InitInternal(title, text);

        if (leftOption != null)
        {
            ClickLeft += leftOption;
        }
        if (rightOption != null)
        {
            ClickRight += rightOption;
        }
        CloseOnAction = closeOnAction;
    }

    /// <summary>
    /// Offsets are added to the current local positions, so the layout works from where the scene
    /// placed each element.
    /// </summary>
    void InitInternal(string title, string text)
    {   
        const float TITLE_OFFSET_DEFAULT = 20f;
        const float PADDING_HEIGHT = 150f;
        
        if (TitleOffset == 0f)
        {
            TitleOffset = TITLE_OFFSET_DEFAULT;
        }
        
        if (PaddingHeight == 0f)
        {
            PaddingHeight = PADDING_HEIGHT;
        }

        // Read before the new text is assigned, so the offsets below work from how far the body
        // grows beyond its prior height.
        float singleLineTextHeight = BodyText.GetComponent<Renderer>().bounds.size.y;

        float WorldTitleOffset = 0f;
        // An empty title adds no TitleOffset, so neither the body nor the background reserves room
        // for it; a null title does not equal string.Empty and still adds it.
        if (title != string.Empty)
        {
            WorldTitleOffset += TitleOffset;
        }
        
        TitleText.text = title;
        BodyText.text = text;
        if(Wide)
            BodyText.wordWrapWidth = WideTextWidth;   
        
        // must commit textmesh updates otherwise we don't get accurate measurements
        TitleText.Commit();
        BodyText.Commit();

        // Setting a known 100 by 100 size and reading the rendered height gives the ratio between
        // sliced-sprite units and world units; if the renderer reports 2 world units, the ratio is
        // 50.
        Background.dimensions = new Vector2(100f,100f);
        float refSize = Background.GetComponent<Renderer>().bounds.size.y;
        float scaleRatioOfSlicedSprite = 100f/refSize;
        
        float titleHeight = TitleText.GetComponent<Renderer>().bounds.size.y;
        float bodyHeight = BodyText.GetComponent<Renderer>().bounds.size.y;
        // World heights are converted to sprite units before padding is added; with title 0.4,
        // body 1.2, ratio 50, padding 150, title offset 20 and no extra height, the result is 80 +
        // 150 + 20 = 250.
        float height = (titleHeight+bodyHeight)*scaleRatioOfSlicedSprite + PaddingHeight + WorldTitleOffset + ExtraBottomHeight;
        
        float extraBottomOffset = 0f;
        if (ExtraBottomHeight != 0f)
        {
            // Converted back to world units so that half of it can shift the title up and the
            // buttons up by the same amount, in opposite senses of the two formulas below.
            extraBottomOffset = (ExtraBottomHeight/scaleRatioOfSlicedSprite);
        }

        Background.dimensions = new Vector2(DefaultWidth,height);
        if(Wide) Background.dimensions = new Vector2(WideWidth,height);

        if (Background2 != null)
        {
            Background2.dimensions = new Vector2(DefaultWidth, height);
            if(Wide) Background2.dimensions = new Vector2(WideWidth, height);
        }

        // Half the body growth plus the title height. For example, a body that grew from 0.3 to
        // 1.2 with title height 0.4 moves the title up by 0.85 world units, which is divided by
        // lossy scale to get local units.
        float titleHalfOffset = ((bodyHeight-singleLineTextHeight)/2f) + titleHeight + extraBottomOffset/2f;
        float buttonsOffset = ((bodyHeight-singleLineTextHeight)/2f) + titleHeight - extraBottomOffset/2f;
     
        TitleText.transform.localPosition = new Vector3(TitleText.transform.localPosition.x,
                                                        TitleText.transform.localPosition.y + titleHalfOffset*(1f/TitleText.transform.lossyScale.y),
                                                        TitleText.transform.localPosition.z);
        
        // The body moves down by the title offset directly, with no lossy-scale conversion, unlike
        // the other elements.
        BodyText.transform.localPosition = new Vector3(BodyText.transform.localPosition.x,
                                                       BodyText.transform.localPosition.y - WorldTitleOffset,
                                                       BodyText.transform.localPosition.z);
        
        XButton.transform.localPosition = new Vector3(XButton.transform.localPosition.x,
                                                      XButton.transform.localPosition.y + titleHalfOffset*(1f/XButton.transform.lossyScale.y),
                                                      XButton.transform.localPosition.z);
        
        if (ActionButton != null && ActionButton.gameObject != null)
        {
            ActionButton.transform.localPosition = new Vector3(ActionButton.transform.localPosition.x,
                                                      ActionButton.transform.localPosition.y - buttonsOffset*(1f/ActionButton.transform.lossyScale.y),
                                                      ActionButton.transform.localPosition.z);
        }

        if (LeftButton != null && LeftButton.gameObject != null)
        {
            LeftButton.transform.localPosition = new Vector3(LeftButton.transform.localPosition.x,
                                                      LeftButton.transform.localPosition.y - buttonsOffset*(1f/LeftButton.transform.lossyScale.y),
                                                      LeftButton.transform.localPosition.z);
        }

        if (RightButton != null && RightButton.gameObject != null)
        {
            RightButton.transform.localPosition = new Vector3(RightButton.transform.localPosition.x,
                                                      RightButton.transform.localPosition.y - buttonsOffset*(1f/RightButton.transform.lossyScale.y),
                                                      RightButton.transform.localPosition.z);
        }
    }
    
    void XButton_Click()
    {
        Trigger(null);
    }
    
    void ActionButton_Click()
    {
        Trigger(ClickAction, CloseOnAction);
    }
    
    void LeftButton_Click()
    {
        Trigger(ClickLeft, CloseOnAction);
    }
    
    void RightButton_Click()
    {
        Trigger(ClickRight, CloseOnAction);
    }

    void Trigger(System.Action action, bool close=true)
    {
        // Close runs before the callback, so a callback that opens another dialog does so after
        // this one has started closing.
        if(close) Close();
        if(action != null) action();
    }
}

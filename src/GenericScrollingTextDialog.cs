/*
 * Shows a text dialog whose body sits in a scrollable area. The OK button runs the stored
 * callback, and the X button only closes the dialog.
 */
using System;
using Holoville.HOTween;
using UnityEngine;

public class GenericScrollingTextDialog : DialogView
{
    public tk2dUIItem OKButton;
    public tk2dUIItem XButton;
    public tk2dTextMesh TitleText;
    public tk2dTextMesh BodyText;
    public tk2dUIScrollableArea ScrollArea;

    private Action ClickAction;
    private bool CloseOnAction;
    
    void Start()
    {
        if (OKButton != null)
        {
            OKButton.OnClick += ActionButton_Click;
        }

        if (XButton != null)
        {
            XButton.OnClick += XButton_Click;
        }
    }

    public void Init(string title, string text, System.Action onAction, bool showXButton = false, bool closeOnAction = true)
    {
        TitleText.text = title;
        BodyText.text = text;
        // The body must be committed first so that the measured content length reflects the new
        // text.
        BodyText.Commit();
        ScrollArea.ContentLength = ScrollArea.MeasureContentLength();

        if (onAction != null)
        {
            // The callback adds to any stored by an earlier Init call.
            ClickAction += onAction;
        }
        CloseOnAction = closeOnAction;
    }

    void XButton_Click()
    {
        Trigger(null);
    }
    
    void ActionButton_Click()
    {
        Trigger(ClickAction, CloseOnAction);
    }
    
    public override void Close()
    {
        base.Close();
    }
    
    /// <summary>
    /// Close comes first, then the callback; the X button passes no callback and closes regardless.
    /// </summary>
    void Trigger(System.Action action, bool close=true)
    {
        if(close) Close();
        if(action != null) action();
    }
}

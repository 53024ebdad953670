/*
 * A dialog with an optional action button and close button that scales up from zero on Start. The
 * action button runs ClickAction and then closes. Close unhooks both handlers before the base
 * close.
 */
using System;
using UnityEngine;

public class SimpleDialog : DialogView
{
    public tk2dUIItem ActionButton;
    public tk2dUIItem CloseButton;

    public Action ClickAction;

    private void Start()
    {
        if (ActionButton != null)
        {
            ActionButton.OnClick += ActionButton_OnClick;
        }

        if (CloseButton != null)
        {
            CloseButton.OnClick += CloseButton_OnClick;
        }

        // Keeps the prefab's scale as the tween target before collapsing to zero, so the dialog
        // grows back to that size over half a second.
        Vector3 scale = transform.localScale;
        transform.localScale = Vector3.zero;
        Holoville.HOTween.HOTween.To(transform, 0.5f, new Holoville.HOTween.TweenParms().Prop("localScale", scale));
    }

    private void ActionButton_OnClick()
    {
        if (ClickAction != null)
        {
            ClickAction();
        }

        this.Close();
    }

    private void CloseButton_OnClick()
    {
        this.Close();
    }

    public override void Open()
    {
        base.Open();
    }

    public override void Close()
    {
        // Removes both handlers so later clicks no longer run ClickAction or Close.
        if (ActionButton != null)
        {
            ActionButton.OnClick -= ActionButton_OnClick;
        }

        if (CloseButton != null)
        {
            CloseButton.OnClick -= CloseButton_OnClick;
        }

        base.Close();
    }
}

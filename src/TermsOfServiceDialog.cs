/*
 * Terms of service dialog. The X and OK buttons close it, and the link button opens the terms page
 * and then closes it.
 */
using Holoville.HOTween;
using System;
using UnityEngine;

public class TermsOfServiceDialog : DialogView
{
    public tk2dUIItem OkButton;
    public tk2dUIItem LinkButton;
    public tk2dUIItem XButton;

    void Start()
    {
        // There are no null checks here, so all three buttons must be assigned.
        XButton.OnClick += XButton_Click;
        OkButton.OnClick += OkButton_Click;
        LinkButton.OnClick += LinkButton_Click;
    }

    public void Init()
    {
    }

    private void XButton_Click()
    {
        Close();
    }

    private void OkButton_Click()
    {
        Close();
    }

    private void LinkButton_Click()
    {
        string termsLink = "http://games-studio.example/tos.html";
        // The platform constant is used when non-empty; otherwise the built-in link is used.
        if (!String.IsNullOrEmpty(PlatformConstants.TERMS_OF_SERVICE_URL))
        {
            termsLink = PlatformConstants.TERMS_OF_SERVICE_URL;
        }
        Util.OpenURL(termsLink);
        Close();
    }
}

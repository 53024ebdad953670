/*
 * First-version feedback dialog that RateAppFlow queues after a rating below five. OK raises
 * OnOKButton and then closes. The close button logs a cancel, raises OnClose and closes.
 */
using System;
using UnityEngine;

public class RateAppFeedback : DialogView
{
    public event Action OnClose;
    public event Action OnOKButton;

    public tk2dUIItem CloseButton;
    public tk2dUIItem OKButton;

    public tk2dTextMesh TextContent;

    private void Start()
    {
        CloseButton.OnClick += CloseButton_OnClick;

        OKButton.OnClick += OKButton_OnClick;
        // Commit is called after setting the text so the tk2d text mesh rebuilds with it.
        TextContent.text = GameStringsUtil.GetString("RateAppFeedbackText");
        TextContent.Commit();
    }

    private void OKButton_OnClick()
    {
        if (OnOKButton != null)
        {
            OnOKButton();
        }

        Close();
    }

    private void CloseButton_OnClick()
    {
        StatsManager.Instance.LogEvent("emailFeedbackRequestDialogCancel", StatsManager.Instance.BuildPlayerStateStats(), false);

        if (OnClose != null)
        {
            OnClose();
        }

        Close();
    }
}

/*
 * First-version review request shown after a five-star rating. It fills two text blocks from game
 * strings. OK raises OnOKButton and then closes. The close button logs a cancel, raises OnClose
 * and closes. Each button raises only its own event, so RateAppFlow's accept handler runs on OK
 * and its Close runs on the close button.
 */
using System;
using UnityEngine;

public class RateAppRequest : DialogView
{
    public event Action OnClose;
    public event Action OnOKButton;

    public tk2dUIItem CloseButton;
    public tk2dUIItem OKButton;

    public tk2dTextMesh TextContent1;
    public tk2dTextMesh TextContent2;

    private void Start()
    {
        CloseButton.OnClick += CloseButton_OnClick;

        OKButton.OnClick += OKButton_OnClick;
        
        TextContent1.text = GameStringsUtil.GetString("RateAppRequestText1");
        TextContent1.Commit();

        TextContent2.text = GameStringsUtil.GetString("RateAppRequestText2");
        TextContent2.Commit();
    }

    private void OKButton_OnClick()
    {
        if (OnOKButton != null)
        {
            // Listeners run before the dialog closes.
            OnOKButton();
        }

        Close();
    }

    private void CloseButton_OnClick()
    {
        StatsManager.Instance.LogEvent("reviewRequestDialogCancel", StatsManager.Instance.BuildPlayerStateStats(), false);

        if (OnClose != null)
        {
            OnClose();
        }

        Close();
    }
}

using System;
using UnityEngine;

/// <summary>
/// A mini dialog that is shown before the main VIP dialog. 
/// When it is shown, it plays some fancy animations.
/// </summary>
[Serializable]
public class VIPIntroView
{
    /// <summary>
    /// The view for this dialog.
    /// </summary>
    public GameObject View;

    /// <summary>
    /// The congratulatons text.
    /// </summary> 
    public tk2dTextMesh BannerText1;
    /// <summary>
    /// Both meshes get the same text, which lets a second copy, such as a shadow layer, stay in
    /// sync.
    /// </summary>
    public tk2dTextMesh BannerText2;

    /// <summary>
    /// The continue button, which flips over to the main view.
    /// </summary>
    public tk2dUIItem ContinueButton;

    /// <summary>
    /// Changes its visibility.
    /// </summary>
    /// <param name="visible"></param>
    public void Show(bool visible)
    {
        if (View != null)
        {
            View.SetActive(visible);
        }
    }

    /// <summary>
    /// Sets the banner text of the main dialog
    /// (congrats text).
    /// </summary>
    /// <value>The banner text.</value>
    public string BannerText
    {
        // There is only a setter; the text meshes are the only place the value is kept.
        set
        {
            if (BannerText1 != null)
            {
                BannerText1.text = value;
            }

            if (BannerText2 != null)
            {
                BannerText2.text = value;
            }
        }
    }
}

using UnityEngine;

/// <summary>
/// A labelled button: its label text and its background sprite can be changed.
/// </summary>
public class GenericButton : MonoBehaviour
{
    public tk2dSlicedSprite Background;

    /// <summary>
    /// The label's object, carrying the tk2dTextMesh.
    /// </summary>
    public GameObject Content;

    public string ButtonText
    {
        get { return Label != null ? Label.text : null; }
        set { SetText(value); }
    }

    /// <summary>
    /// The name of the background sprite shown.
    /// </summary>
    public string BackgroundId { get; private set; }

    private tk2dTextMesh Label
    {
        get { return Content != null ? Content.GetComponent<tk2dTextMesh>() : GetComponentInChildren<tk2dTextMesh>(); }
    }

    public void SetText(string text)
    {
        tk2dTextMesh label = Label;
        if (label != null)
        {
            label.text = text;
            label.Commit();
        }
    }

    public void SetBackground(string spriteName)
    {
        BackgroundId = spriteName;
        if (Background != null)
        {
            Background.SetSprite(spriteName);
        }
    }
}

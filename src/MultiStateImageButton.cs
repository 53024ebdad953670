using UnityEngine;

/// <summary>
/// An image button with several looks, one per state (e.g. spin, free spin, autospin): each state
/// has its image and its pressed image.
/// </summary>
public class MultiStateImageButton : MonoBehaviour
{
    public tk2dUIItem ButtonObject;
    public tk2dSprite ImageSprite;

    public string[] DefaultImages;
    public string[] OnDownImages;

    public int State { get; private set; }

    void Start()
    {
        ButtonObject.OnRelease += OnRelease;
        ButtonObject.OnDown += OnDown;
        ShowImage(DefaultImages);
    }

    /// <summary>
    /// A state with no image of its own keeps the image shown.
    /// </summary>
    public void SetState(int state)
    {
        State = state;
        ShowImage(DefaultImages);
    }

    void OnRelease()
    {
        ShowImage(DefaultImages);
    }

    void OnDown()
    {
        ShowImage(OnDownImages);
    }

    private void ShowImage(string[] images)
    {
        if (ImageSprite != null && images != null && State < images.Length && !string.IsNullOrEmpty(images[State]))
        {
            ImageSprite.SetSprite(images[State]);
        }
    }
}

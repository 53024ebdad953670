/// <summary>
/// Tells the player how to enter by post instead of in the game; it only closes.
/// </summary>
public class AltPostcardEntry : DialogView
{
    public tk2dUIItem CloseButton;

    void Start()
    {
        if (CloseButton != null)
        {
            CloseButton.OnClick += Close;
        }
    }
}

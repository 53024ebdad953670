/*
 * Non-looping animation naming a dialog. It plays for three seconds and locks the UI just as long.
 */
using Engine;

public class ShowStaticDialogAnimation : SlotAnimation
{
	public ShowStaticDialogAnimation(string name)
	{
        DialogName = name;
		CanLoop = false;
        Duration = 3.0f;
        UILockTime = 3.0f;
    }

	public string DialogName { get; set; }
}

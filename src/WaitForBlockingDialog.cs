/*
 * Non-looping, non-mandatory animation with duration -1 and no data.
 */
using Engine;

public class WaitForBlockingDialog : SlotAnimation
{
    public WaitForBlockingDialog()
    {
        CanLoop = false;
        Duration = -1;
    }
}

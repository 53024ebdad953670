/// <summary>
/// The root of a generic machine: its bottom UI override is dressed with its builder's art.
/// </summary>
public class GenericMachineRoot : SimpleMachineRoot
{
    public GenericMachineBuilder Builder;

    protected override void SetBottomUIOverride(BaseBottomUI BottomUIOverride, string BottomUIText)
    {
        UI.CurrentSlotMachineUI.SetBottomUIOverride(BottomUIOverride, BottomUIText, Builder);
    }
}

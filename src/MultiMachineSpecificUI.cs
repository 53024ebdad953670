/// <summary>
/// The machine UI of the multi-machine screen, with its own info button.
/// </summary>
public class MultiMachineSpecificUI : BaseMachineSpecificUI
{
    public tk2dUIItem InfoButton;

    public override string GetType()
    {
        return "Multi";
    }
}

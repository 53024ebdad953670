/// <summary>
/// A machine UI variant with no extra behaviour; its GetType override returns "Default".
/// </summary>
public class DefaultMachineSpecificUI : BaseMachineSpecificUI
{
	public DefaultMachineSpecificUI ()
	{
	}

	public override string GetType()
    {
        return "Default";
    }
}

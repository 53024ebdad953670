/// <summary>
/// Holds one experiment's settings as plain properties, with no logic or validation.
/// </summary>
public class ExperimentData
{
	public string Name { get; set; }
	public string HashMethod { get; set; }
	public string Salt { get; set; }
	public string Type { get; set; }
	public int Value { get; set; }
	public bool InstallOnly { get; set; }
    public bool AllowHoldout { get; set; }
}

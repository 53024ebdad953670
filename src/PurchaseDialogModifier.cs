/*
 * Modifier holding a single action string, given by its constructor.
 */
using System;

public class PurchaseDialogModifier : Modifier
{
	public string Action = string.Empty;

	public const string ConfigKey = "PurchaseDialog";

	public PurchaseDialogModifier(string action)
	{
		Action = action;
	}
}

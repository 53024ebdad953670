/*
 * Holds only the type key string for piggy bank module data.
 */
using System;

public class PiggyBankDataObject : IModuleDataObject
{
	public const string Type = "PiggyBank";
}

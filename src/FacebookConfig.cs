/*
 * Facebook settings that start enabled, with a credit grant for signup.
 */
using System;

[Serializable]
public class FacebookConfig
{
	public FacebookConfig()
	{
		Enabled = true;
	}

	public bool Enabled { get; set; }
	public double CreditGrantOnSignup { get; set; }
}

/*
 * Adds an X button that closes this internet-required dialog.
 */
using UnityEngine;

public class NoInternetDialog : InternetRequiredDialog
{
	public tk2dUIItem XButton;

	void Start()
	{
		XButton.OnClick += XButton_Click;
	}

	void XButton_Click()
	{
		Close();
	}
}

/*
 * Shows a modal that sends the player to the store and takes its art and text from a dictionary of
 * remote image URLs and strings. Start wires the buttons and turns the art on. Init loads each
 * listed image by coroutine and hides the pieces that have no entry. If the update button or its
 * image is missing, the dialog closes through ForceClose, which also runs the OnClose callback.
 */
using UnityEngine;
using System.Collections.Generic;

public class ForceUpdateDialogue : DialogView
{
	public tk2dUIItem UpdateGameButton;
	public tk2dUIItem CloseDialogueButton;
	public tk2dSprite UpdateBtnImage;
	public tk2dSprite CloseBtnImage;
	public tk2dSprite BGImage;
	public tk2dSprite LogoImage;
	public tk2dSprite LeftIconImage;
	public tk2dSprite HeadlineImage;
	public tk2dTextMesh ModalText;

    public System.Action OnClose { get; set; }

	// Use this for initialization
	void Start () 
	{
		if (UpdateGameButton != null)
		{
			UpdateGameButton.OnClick += UpdateGame;
		}
		else
		{
			ForceClose();
		}

		if (CloseDialogueButton != null)
		{
			// The close button calls the base Close, so this handler does not itself invoke
			// OnClose.
			CloseDialogueButton.OnClick += Close;
		}

		if (HeadlineImage != null)
		{
			HeadlineImage.gameObject.SetActive(true);
		}

		if (LeftIconImage != null)
		{
			LeftIconImage.gameObject.SetActive(true);
		}

		if (LogoImage != null)
		{
			LogoImage.gameObject.SetActive(true);
		}

		if (BGImage != null)
		{
			BGImage.gameObject.SetActive(true);
		}
    }

    public void Init(Dictionary<string, string> assets)
    {
		//we should probably setup BG and logo before header
		//but doesn't matter as long as header sortings are as defined below
		if (assets.ContainsKey("BGImage"))
		{
			// The background sorts at 2 and the logo, icon, headline and buttons at 3, so the
			// background stays behind the rest in whatever order the downloads finish.
			StartCoroutine(Util.LoadRemoteAsset(BGImage, assets["BGImage"], 0f, 0f, 2));
			BGImage.SortingOrder = 2;
		}

		if (assets.ContainsKey("LogoImage"))
		{
			StartCoroutine(Util.LoadRemoteAsset(LogoImage, assets["LogoImage"], 0f, 0f, 4));
			LogoImage.SortingOrder = 3;
		}
		else
		{
			LogoImage.gameObject.SetActive(false);
		}

		if (assets.ContainsKey("LeftIconImage"))
		{
			StartCoroutine(Util.LoadRemoteAsset(LeftIconImage, assets["LeftIconImage"], 0f, 0f, 4));
			LeftIconImage.SortingOrder = 3;
		}
		else
		{
			LeftIconImage.gameObject.SetActive(false);
		}
		
		if (assets.ContainsKey("HeadlineImage"))
		{
			StartCoroutine(Util.LoadRemoteAsset(HeadlineImage, assets["HeadlineImage"], 0f, 0f, 4));
			HeadlineImage.SortingOrder = 3;
		}
		else
		{
			HeadlineImage.gameObject.SetActive(false);
		}

		// The close art must be present and non-empty; otherwise the close button is hidden.
		if (CloseDialogueButton != null && assets.ContainsKey("CloseImage") && !string.IsNullOrEmpty(assets["CloseImage"]))
		{
			StartCoroutine(Util.LoadRemoteAsset(CloseBtnImage, assets["CloseImage"], 0f, 0f, 10));
			CloseBtnImage.SortingOrder = 3;
		}
		else if (CloseDialogueButton != null)
		{
			CloseDialogueButton.gameObject.SetActive(false);
		}

		if (assets.ContainsKey("UpdateBtn") && UpdateBtnImage != null && !string.IsNullOrEmpty(assets["UpdateBtn"]))
		{
			StartCoroutine(Util.LoadRemoteAsset(UpdateBtnImage, assets["UpdateBtn"], 0f, 0f, 10));
			UpdateBtnImage.SortingOrder = 3;
		}
		else
		{
			ForceClose();
		}

		// ModalText is read with the indexer, so the dictionary must hold that key or a
		// KeyNotFoundException is thrown. The text is set even after a missing update image has
		// already closed the dialog.
		ModalText.text = assets["ModalText"];
	}

	void UpdateGame()
	{
		Application.OpenURL(PlatformConstants.STORE_URL);
	}

	void ForceClose()
	{
		// OnClose is cleared after it is called, so the callback fires at most once per assignment
		// even if both Start and Init reach ForceClose.
		base.Close(); // close the dialog view
        if (OnClose != null) OnClose();
        OnClose = null;
    }
}

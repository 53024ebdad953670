/*
 * Dialog parts whose content comes from the first active modifier of a given type. The base view
 * has a hit area that closes an attached dialog. The post-purchase view can show an image, text
 * and a buy-now action. The URL view opens a more-info link. Each subclass subscribes the hit area
 * in Start only when its modifier enables it, and the base handler unsubscribes it, so later
 * clicks do nothing.
 */
using UnityEngine;
using Engine;
using System;

public class DialogModifierView : DialogView
{
	public GameObject ModifierContainer;
	public DialogView CurrentDialogView;
	public tk2dUIItem ButtonHitArea;

	protected DialogURLModifier CurrentDialogModifier
	{
		get;
		set;
	}

	/// <summary>
	/// Removes the hit-area handler first, then closes the attached dialog if one is set.
	/// </summary>
	protected virtual void ButtonHitArea_click()
	{
		if (ButtonHitArea != null)
		{
			ButtonHitArea.OnClick -= ButtonHitArea_click;
		}

		if (CurrentDialogView != null)
		{
			CurrentDialogView.Close();
		}
	}
}

public class PostPurchaseModifierView : DialogModifierView
{
	public tk2dUIItem ActionButton;
	public tk2dUIItem CloseButton;

	public tk2dSprite EventImage;
	public tk2dTextMesh MessageText;

	private UILogic UI
	{
		get;
		set;
	}

	private PostPurchaseDialogModifier CurrentModifier
	{
		get;
		set;
	}

	public System.Action OnPostDialogAction
	{
		get;
		set;
	}

	// Use this for initialization
	void Start()
	{
		if (CloseButton != null)
		{
			CloseButton.OnClick += Close;
		}

		// Without an active post-purchase modifier, the view keeps its authored content and the
		// hit area stays unsubscribed.
		PostPurchaseDialogModifier ppModifier = Modifier.GetFirstActive<PostPurchaseDialogModifier>();
		if (ppModifier != null)
		{
			CurrentModifier = ppModifier;

			// The action button's visibility and the hit-area subscription both follow
			// ShowBuyNowButton.
			ActionButton.gameObject.SetActive(CurrentModifier.ShowBuyNowButton);

			if (CurrentModifier.ShowBuyNowButton)
			{
				ButtonHitArea.OnClick += ButtonHitArea_click;
			}

			if (!string.IsNullOrEmpty(CurrentModifier.ImageURL) && EventImage != null)
			{
				StartCoroutine(Util.LoadRemoteAsset(EventImage, CurrentModifier.ImageURL));
				// The image is raised to sorting order 2 and shown right away, while the coroutine
				// loads the remote asset.
				EventImage.SortingOrder = 2;
				EventImage.gameObject.SetActive(true);
			}

			if (!string.IsNullOrEmpty(CurrentModifier.Text) && MessageText != null)
			{
				MessageText.text = CurrentModifier.Text;
			}
		}
	}

	public void Init(System.Action onPostDialogAction)
	{
		this.OnPostDialogAction = onPostDialogAction;
	}

	/// <summary>
	/// The steps run in order: the base closes the attached dialog and unsubscribes, this view
	/// closes, then the callback runs. The callback is invoked without a null check, so Init must
	/// be called before a click.
	/// </summary>
	protected override void ButtonHitArea_click()
	{
		base.ButtonHitArea_click();

		Close();
		OnPostDialogAction();
	}
}

public class URLModifierView : DialogModifierView
{
	public tk2dTextMesh URLText;

    // Use this for initialization
    void Start ()
	{
		// The container is shown only when a URL modifier is active. Clicks are wired, and the
		// link text tinted from the hex color, only when MoreInfoURL is non-empty.
		if (ModifierContainer != null)
		{
			DialogURLModifier urlModifier = Modifier.GetFirstActive<DialogURLModifier>();
			if (urlModifier != null)
			{
				ModifierContainer.SetActive(true);
				CurrentDialogModifier = urlModifier;
				if (!string.IsNullOrEmpty(CurrentDialogModifier.MoreInfoURL))
				{
					ButtonHitArea.OnClick += ButtonHitArea_click;
					URLText.color = Util.HexToColor(CurrentDialogModifier.URLColor);
				}
			}
			else
			{
				ModifierContainer.SetActive(false);
			}
		}
	}

	protected override void ButtonHitArea_click()
	{
		base.ButtonHitArea_click();

		Util.OpenURL(CurrentDialogModifier.MoreInfoURL);
	}
}

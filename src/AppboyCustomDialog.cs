/*
 * Shows a custom in-app message dialog. Init keeps the message, builds a one-sprite collection
 * from the given texture to display it, and logs a view event. The action button passes the
 * message URI to IncentiveManager's reward parsing, and the close button logs a close event; both
 * then close the dialog.
 */
using UnityEngine;

public class AppboyCustomDialog : DialogView
{
  public tk2dUIItem ActionButton;
  public tk2dUIItem CloseButton;
  public tk2dTextMesh Title;
  public tk2dTextMesh Body;

  public tk2dSprite EventImage;

  // The in-app message that holds data about this dialog
  private Appboy.Models.InAppMessage.IInAppMessage AppMessage;

  void Start()
  {
    if (ActionButton != null)
    {
      ActionButton.OnClick += ActionButton_OnClick;
    }

    if (CloseButton != null)
    {
      CloseButton.OnClick += CloseButton_OnClick;
    }
  }

  public void Init (Appboy.Models.InAppMessage.IInAppMessage appMessage, Texture2D eventImage)
  {
    // Keep the in-app message
    AppMessage = appMessage;

    // Replace the sprite image with our new image.
    tk2dSpriteCollectionData newSpriteCollection = tk2dSpriteCollectionData.CreateFromTexture(eventImage, tk2dSpriteCollectionSize.PixelsPerMeter(2.0f), new string[] { "Image" }, new  Rect[] { new Rect(0, 0, eventImage.width, eventImage.height) }, new  Vector2[] { new Vector2(eventImage.width / 2f, eventImage.height / 2f) });

    EventImage.SetSprite(newSpriteCollection, "Image");
    EventImage.SortingOrder = 2;
    EventImage.gameObject.SetActive(true);

    StatsManager.Instance.QuickEvent("AppboyInGameDialog_viewed");
  }

  private void CloseButton_OnClick()
  {
    StatsManager.Instance.QuickEvent("AppboyInGameDialog_closed");

    Close();
  }

  private void ActionButton_OnClick()
  {
    // AppMessage is set only in Init, so Init must run before this button is clicked.
    IncentiveManager.Instance.ParseApplinkUrlReward(AppMessage.URI);

    Close();
  }

  public override void Close()
  {
    // Handlers are removed before the base close so that later clicks no longer reach this dialog.
    ActionButton.OnClick -= ActionButton_OnClick;
    CloseButton.OnClick -= CloseButton_OnClick;

    base.Close();
  }
}

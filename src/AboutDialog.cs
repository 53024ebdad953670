/*
 * Shows an about dialog: Init fills the body with user debug data joined by newlines, the X button
 * closes it, and the email button queues an EmailRequest dialog and then closes this one.
 */
using UnityEngine;
using System;
using System.Collections;

public class AboutDialog : DialogView
{
  public tk2dTextMesh HeaderText;
  public tk2dTextMesh BodyText;
  public tk2dUIItem EmailButton;
  public tk2dUIItem XButton;

  public string Source = "menu_dialog";
  public string Name = "about_dialog";

  private void Start ()
  {
    XButton.OnClick += XButton_Click;
    EmailButton.OnClick += EmailButton_Click;
  }

  public void Init ()
  {
    BodyText.text = UserManager.Instance.GenerateLessDebugData("\n", true);
  }

  private void XButton_Click ()
  {
    Close ();
  }

  private void EmailButton_Click ()
  {
    UILogic sceneObject = (UILogic)UnityEngine.Object.FindObjectOfType(typeof(UILogic));
    EmailRequest dialog = sceneObject.DialogManager.CreateDialog<EmailRequest>("EmailRequest", "DialogPrefabs/");

    // If CreateDialog returns null, nothing is queued, but this dialog still closes.
    if (dialog != null)
    {
      sceneObject.DialogManager.Queue(dialog, false);
    }
    Close ();
  }

}

/*
 * After a spin, schedules low-credit notifications for the user's credits and looks up an active
 * low-credits special offer. When there is an offer, it loads the offer's dialog, downloads its
 * image if an ImageURL is set, and creates and queues the dialog. It completes only when that
 * dialog closes, which AutoComplete being off allows. With no offer, a failed image download, or
 * no dialog created, it completes at once.
 */
using System.Collections;
using Engine;
using UnityEngine.Networking;

public class SpecialOfferOnSpinResultOperation : MachineViewOperation
{
  private SpecialOfferDialog SpecialOfferDialog;
  private User User;

  public SpecialOfferOnSpinResultOperation(SimpleMachineView view, User user)
    : base(view)
  {
    Skippable = false;
    AutoComplete = false;

    User = user;
  }

  protected override IEnumerator Process()
  {
    LowCreditsTriggerParams lowCreditParams = new LowCreditsTriggerParams(User.Credits);
    IncentiveManager.Instance.ScheduleTriggeredNotifications<LowCreditsTrigger, LowCreditsTriggerParams>(lowCreditParams);
    SpecialOffer offer = SpecialOfferManager.Instance.GetActiveOffer<LowCreditsTrigger, LowCreditsTriggerParams>(lowCreditParams);

    if (offer == null)
    {
      Complete();
    }
    else
    {
      SpecialOfferDialog = null;
      // The dialog's assets are loaded before CreateDialog uses the offer's prefab.
      yield return global::SpecialOfferDialog.LoadSpecialOfferDialog(offer);

      if (!string.IsNullOrEmpty(offer.ImageURL))
      {
        UnityWebRequest www = UnityWebRequestTexture.GetTexture(offer.ImageURL);
        yield return www.Send();
        try
        {
          // Both an unsuccessful request and a missing texture are routed through the catch block.
          if (UnityWebRequestEx.IsSuccessfulRequest(www) && (www.downloadHandler as DownloadHandlerTexture).texture != null)
          {
            SpecialOfferDialog = View.Root.UI.DialogManager.CreateDialog<SpecialOfferDialog>(offer.PrefabName);
            SpecialOfferDialog.Initialize(offer, null, (www.downloadHandler as DownloadHandlerTexture).texture);
          }
          else
          {
            throw new System.Exception();
          }
        }
        catch
        {
          // A failed image drops the offer for this spin; the event is logged and no dialog is
          // shown.
          StatsManager.Instance.LogEvent("TextureDownloadFailed", new System.Collections.Generic.Dictionary<string, object>
          {
            { "source", "SpecialOfferOnSpinResultOperation" }
          }, false, 0, false, 0);

          Complete();
          yield break;
        }
      }
      else
      {
        SpecialOfferDialog = View.Root.UI.DialogManager.CreateDialog<SpecialOfferDialog>(offer.PrefabName);
        SpecialOfferDialog.Initialize(offer, null, null);
      }

      if (this.SpecialOfferDialog != null)
      {
        View.Root.UI.DialogManager.Queue(SpecialOfferDialog);
        // Closing the dialog is what completes the operation.
        this.SpecialOfferDialog.OnDialogClosed += OnSpecialOfferDialogClosed;
      }
      else
      {
        Complete();
      }
    }
  }

  protected void OnSpecialOfferDialogClosed()
  {
    // Unsubscribed so a reused dialog cannot complete this operation twice.
    SpecialOfferDialog.OnDialogClosed -= OnSpecialOfferDialogClosed;
    Complete();
  }
}

/*
 * Creates and queues a special offer dialog, downloading its image first when one is given, and
 * can run a countdown to the user's stored "SpecialDealEnd" date. LoadSpecialDealDialog is a
 * coroutine: with an image URL it waits for the texture and creates the dialog only on success.
 * Without a URL it creates the dialog with no override image. Update ticks the timer each frame
 * while the timer is active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class SpecialDealDialog : SpecialOfferDialog
{
    public CountdownTimer Timer;

    public static IEnumerator LoadSpecialDealDialog(SpecialOffer offer, Action onPurchaseComplete, bool CountdownTimer)
    {
        UILogic UI = FindObjectOfType<UILogic>();

        SpecialDealDialog specialDealInstance = null;

        if (!string.IsNullOrEmpty(offer.ImageURL))
        {
            UnityWebRequest www = UnityWebRequestTexture.GetTexture(offer.ImageURL);
            // The coroutine resumes once the request finishes. A failed request, a missing
            // texture, or an exception while creating the dialog goes to the catch, which logs
            // TextureDownloadFailed.
            yield return www.Send();

            try
            {
                if (UnityWebRequestEx.IsSuccessfulRequest(www) && ((DownloadHandlerTexture)www.downloadHandler).texture != null)
                {
                    specialDealInstance = UI.DialogManager.CreateDialog<SpecialDealDialog>(offer.PrefabName, "DialogPrefabs/");
                    specialDealInstance.Initialize(offer, onPurchaseComplete, ((DownloadHandlerTexture)www.downloadHandler).texture, CountdownTimer);
                }
                else
                {
                    throw new System.Exception();
                }
            }
            catch
            {
                StatsManager.Instance.LogEvent("TextureDownloadFailed",
                                               new Dictionary<string, object> { { "source", "SpecialDealDialog" } });
            }
        }
        else
        {
            specialDealInstance = UI.DialogManager.CreateDialog<SpecialDealDialog>(offer.PrefabName, "DialogPrefabs/");
            specialDealInstance.Initialize(offer, onPurchaseComplete, null, CountdownTimer);
        }

        // Stays null after a failed download, so nothing is queued.
        if (specialDealInstance != null)
        {
            UI.DialogManager.Queue(specialDealInstance);
        }
    }

    public void Initialize(SpecialOffer offer, Action onPurchaseComplete = null, Texture2D offerImageOverride = null, bool SpecialDealCountdown = false)
    {
        base.Initialize(offer, onPurchaseComplete, offerImageOverride);

        if (Timer != null && Timer.gameObject != null && SpecialDealCountdown)
        {
            Timer.gameObject.SetActive(true);
            // Reads GetDate through .Value, so the user must have a SpecialDealEnd date whenever
            // the countdown is requested.
            Timer.SetEnd(UserManager.Instance.User.GetDate("SpecialDealEnd").Value);
        }
        else if (Timer != null && Timer.gameObject != null)
        {
            // Without a countdown the timer is hidden, so Update skips it.
            Timer.gameObject.SetActive(false);
        }
    }
    private void Update()
    {
        if (Timer != null && Timer.gameObject != null && Timer.gameObject.activeSelf)
        {
            Timer.UpdateTimer();
        }
    }
}

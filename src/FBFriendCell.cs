/*
 * Friend row that shows a name, a profile picture and a send-gift or send-invite button, and runs
 * a stored callback when the gift is sent. Populate fills in the text and starts LoadProfilePic on
 * UnityRunner. A static set shared by every cell caps concurrent picture downloads at six, and
 * each finished texture is stretched across the image quad.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class FBFriendCell : MonoBehaviour
{
    private const int MaxLoadRequests = 6;
    /// <summary>
    /// Keyed by URL, so concurrent loads of one URL take up a single slot.
    /// </summary>
    private static HashSet<string> PendingProfilePictures = new HashSet<string>();

    public tk2dSprite Image;
    public tk2dTextMesh Name;
    public tk2dTextMesh ButtonText;
    public tk2dUIToggleButton Checkbox;

    public Action SendGiftCallback { get; set; }
    public FBUser User { get; set; }

    //------------------------------------------------------------------------
    // Main Functions
    //------------------------------------------------------------------------

    void Start()
    {
    }

    public bool IsChecked()
    {
        if (Checkbox == null)
        {
            return false;
        }
        return Checkbox.IsOn;
    }

    public void Populate(FBUser user, Action sendGiftCallback, bool isInvite)
    {
        // Returns before User and the callback are stored, so an early exit keeps any values from
        // an earlier Populate.
        if (user == null || UnityRunner.Instance == null)
        {
            return;
        }

        ButtonText.text = isInvite ? "SEND INVITE" : "SEND GIFT";

        if (Name != null && !string.IsNullOrEmpty(user.Name))
        {
            Name.text = user.Name;
        }

        // The coroutine runs on UnityRunner rather than on this cell, so the callback re-checks
        // that the image is still active in the hierarchy before it uses the texture.
        UnityRunner.Instance.StartCoroutine(LoadProfilePic(user.ImageUrl, delegate(Texture2D t)
        {
            if (t == null)
            {
                Debug.LogError("Bad texture from profile pic");
                return;
            }

            if (Image == null || Image.gameObject == null || !Image.gameObject.activeInHierarchy) { return; }
            Renderer renderer = Image.gameObject.GetComponent<Renderer>();
            if (renderer == null) { return; }
            //Sets Profile picture
            renderer.material.mainTexture = t;

            // The UVs are written to sharedMesh, so every object using that mesh gets the full 0-1
            // mapping; indices 0 to 3 assume a four-vertex quad.
            MeshFilter meshFilter = Image.gameObject.GetComponent<MeshFilter>();
            if (meshFilter == null) { return; }


            //Sets up UVs for profile picture
            Vector2[] meshUvs = meshFilter.sharedMesh.uv;
            //bottom left
            meshUvs[0] = new Vector2();
            //bottom right
            meshUvs[1] = new Vector2(1, 0);
            //upper left
            meshUvs[2] = new Vector2(0, 1);
            //upper right
            meshUvs[3] = new Vector2(1, 1);


            meshFilter.sharedMesh.uv = meshUvs;
        }));
        User = user;
        SendGiftCallback = sendGiftCallback;
    }

    public void SendGift()
    {
        if (SendGiftCallback != null)
        {
            SendGiftCallback();
        }
    }

    private IEnumerator LoadProfilePic(string url, Action<Texture2D> callback)
    {
        // Waits one frame at a time until fewer than MaxLoadRequests URLs are pending.
        while (PendingProfilePictures.Count >= MaxLoadRequests)
        {
            yield return null;
        }

        PendingProfilePictures.Add(url);

        using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(url))
        {
            yield return www.Send();
            // Exceptions thrown while reading the texture or inside the callback are both logged
            // as TextureDownloadFailed.
            try
            {
                if (callback != null)
                {
                    callback((www.downloadHandler as DownloadHandlerTexture).texture);
                }
            }
            catch
            {
                StatsManager.Instance.LogEvent("TextureDownloadFailed", new Dictionary<string, object>() {
                    { "source", "FBFriendCell" },
                });
            }
        }

        // Frees the slot after the request is disposed, letting a waiting cell start its download.
        PendingProfilePictures.Remove(url);
    }
}

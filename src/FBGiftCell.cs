/*
 * Inbox row for one received gift request, showing the sender's name, the BasicGift credit amount
 * and, when the sender has an image URL, their profile picture. Populate stores the request for
 * the inbox's accept-all step. It then starts a download on UnityRunner with no throttling, and
 * the callback stretches the texture across the image quad. OnDestroy drops the stored request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class FBGiftCell : MonoBehaviour
{
    public tk2dSprite Image;
    public tk2dTextMesh Name;
    public tk2dTextMesh Reward;

    public FBRequest Request { get; private set; }

    //------------------------------------------------------------------------
    // Main Functions
    //------------------------------------------------------------------------

    public virtual void Populate(FBRequest request, FBUser friend)
    {
        Request = request;

        // A sender not found among the friends is shown as A friend and gets no picture.
        string friendName = (friend != null) ? friend.Name : "A friend";
        if (Name != null)
        {
            Name.text = friendName;
        }

        if (Reward != null)
        {
            Reward.text = "+" + Util.CreditFormat(UserManager.Instance.User.LastBundleConfig.GetGift("BasicGift").Count);
        }

        if (friend == null || string.IsNullOrEmpty(friend.ImageUrl))
        {
            return;
        }

        string url = friend.ImageUrl;

        Action<Texture2D> callback = delegate (Texture2D t)
        {
            if (t == null)
            {
                Debug.LogError("Bad texture from profile pic");
                return;
            }
            // Unity's null check on gameObject catches a cell destroyed while the download was
            // running.
            if (gameObject == null || Image == null || Image.gameObject == null) { return; }
            Renderer renderer = Image.gameObject.GetComponent<Renderer>();
            if (renderer == null || renderer.material == null) { return; }
            //Sets Profile picture
            renderer.material.mainTexture = t;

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
            // Written to sharedMesh, so the full-texture UVs apply to every object sharing this
            // mesh.
            meshFilter.sharedMesh.uv = meshUvs;
        };

        UnityRunner.Instance.StartCoroutine(LoadProfilePic(url, callback));
    }

    public void Dispose()
    {
        // With Request cleared, the inbox's accept-all loop skips this cell.
        Request = null;
    }

    private void OnDestroy()
    {
        Dispose();
    }

    private IEnumerator LoadProfilePic(string url, Action<Texture2D> callback)
    {
        using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(url))
        {
            yield return www.Send();
            // Exceptions from reading the texture or from the callback are logged as
            // TextureDownloadFailed, with this cell as the source.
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
                    { "source", "FBGiftCell" },
                });
            }
        }
    }
}

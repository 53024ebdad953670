/*
 * Shows a player's avatar on a tk2d sprite, either a Facebook profile image or a fake picture
 * derived from the name. Downloads run as coroutines on UnityRunner because this class is not a
 * MonoBehaviour. Results, including failures stored as null, go into a static cache keyed by URL
 * that every instance shares. Each async callback compares the id or name it was started for with
 * the current one, so a late download never overwrites a newer picture. profilePicId remembers
 * what is already shown so repeated setup calls with the same player are skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class PlayerImage
{
    /// <summary>
    /// A null value marks a URL that already failed. Later lookups hit the cache and show the
    /// loading image instead of retrying.
    /// </summary>
    public static Dictionary<string, Texture2D> ProfilePictures = new Dictionary<string, Texture2D>();
    private const int FAKE_PIC_COUNT = 187;
    private static readonly string PROFILE_PIC_URL_BASE = PlatformConstants.REMOTE_BASE + "/ProfilePictures/profile_pic_";

    #region Default Icon Collecitons

    public tk2dSpriteCollectionData FallbackFakePlayerIconCollection { get; set; }
    public tk2dSpriteCollectionData DefaultIconCollection { get; set; }

    #endregion

    private string Name;
    private string FacebookId;

    public tk2dSprite ProfilePic;

    private string profilePicId = null;

    public void SetupProfilePic(string name, string facebookId, tk2dSprite profilePic)
    {
        Name = name;
        FacebookId = facebookId;
        ProfilePic = profilePic;

        // Nothing is stored visually for a missing or inactive sprite. The fields are still
        // updated, so a later call can compare against them.
        if (ProfilePic == null || !ProfilePic.isActiveAndEnabled) return;

        if (!string.IsNullOrEmpty(FacebookId))
        {
            if (profilePicId == FacebookId)
                return;
            
            var pictureUrl = FacebookManager.GenerateFBImageURL(FacebookId);

            //we can't do a simple find/exists for the key becasuse these requests are queued 
            //resulting in created the file in another area of code before the find is called
            //a take my chances way of finding the pic w/ success.. 
            if (ProfilePictures.ContainsKey(pictureUrl))
            {
                profilePicId = FacebookId;
                SetupProfilePicture(ProfilePictures[pictureUrl]);
            }
            else
            {
                // The loading image is shown at once while the download runs.
                SetupProfilePicture(PersistedLogicManager.Instance.profilePicLoading);
                var requestedId = FacebookId;
                UnityRunner.Instance.StartCoroutine(LoadProfilePic(pictureUrl, (texture2D) =>
                {
                    // Discards the result if SetupProfilePic was called again with a different id
                    // in the meantime.
                    if (FacebookId != requestedId) return;
                    if (ProfilePic == null || !ProfilePic.isActiveAndEnabled) return;        

                    if (texture2D != null)
                    {
                        if (!ProfilePictures.ContainsKey(pictureUrl))
                            ProfilePictures[pictureUrl] = texture2D;

                        profilePicId = FacebookId;
                        SetupProfilePicture(texture2D);
                    }
                    else
                    {
                        SetupProfilePicture(PersistedLogicManager.Instance.profilePicLoading);
                        profilePicId = FacebookId;
                        if (!ProfilePictures.ContainsKey(pictureUrl))
                            ProfilePictures[pictureUrl] = null;
                    }
                }, () =>
                {
                    // The error path also caches null, so this URL is never requested again while
                    // the app runs.
                    if (FacebookId != requestedId) return;
                    SetupProfilePicture(PersistedLogicManager.Instance.profilePicLoading);
                    profilePicId = FacebookId;
                    if (!ProfilePictures.ContainsKey(pictureUrl))
                        ProfilePictures[pictureUrl] = null;
                }));
            }
        }
        else
        {
            SetupFakePicture(name);
        }

        
    }

    /// <summary>
    /// A null texture falls back to the loading image. The first four UVs are reset to the full 0
    /// to 1 square so the whole downloaded texture covers the quad instead of an atlas region. This
    /// needs a mesh with at least four UVs. Because sharedMesh is edited, every object using that
    /// mesh gets these UVs.
    /// </summary>
    void SetupProfilePicture(Texture texture2D)
    {
        if (texture2D == null)
        {
            SetupProfilePicture(PersistedLogicManager.Instance.profilePicLoading);
            return;
        }

        ProfilePic.gameObject.SetActive(true);
        Renderer renderer2 = ProfilePic.gameObject.GetComponent<Renderer>();
        renderer2.material.mainTexture = texture2D;

        MeshFilter meshFilter = ProfilePic.gameObject.GetComponent<MeshFilter>();

        if (meshFilter != null && meshFilter.sharedMesh != null)
        {
            Vector2[] uvs = meshFilter.sharedMesh.uv;
            uvs[0] = new Vector2(0.0f, 0.0f);
            uvs[1] = new Vector2(1.00f, 0.0f);
            uvs[2] = new Vector2(0.0f, 1.00f);
            uvs[3] = new Vector2(1.00f, 1.00f);
            meshFilter.sharedMesh.uv = uvs;
        }
    }

    void SetupFakePicture(string playerName)
    {
        //If there is no tk2dSprite (due to some event during scene lifetime) just return for now
        if (ProfilePic == null)
            return;

        // "You" and "VIPYou" are matched against the Name field. The first shows the local
        // player's picture and the second hides the sprite.
        if (Name == "You")
        {
            profilePicId = Name;
            SetupProfilePicture(PersistedLogicManager.Instance.profilePicYou);
        }
        else if (Name == "VIPYou")
        {
            ProfilePic.gameObject.SetActive(false);
        }
        else
        {
            if (profilePicId == Name)
                return;

            //if there is a compiled fallback player icon collection, 
            //just grab the pic using a damn hash code
            if (FallbackFakePlayerIconCollection != null)
            {
                // The string hash is made non-negative and reduced modulo the collection count, so
                // the same name picks the same sprite index while the hash stays the same.
                var randonIndex = Math.Abs(playerName.GetHashCode()) % FallbackFakePlayerIconCollection.Count;
                ProfilePic.SetSprite(FallbackFakePlayerIconCollection, randonIndex);
            }
            else
            {
                //hash the name
                ulong nameHash = CalculateHash(Name) % FAKE_PIC_COUNT + 1;

                //figure our which fake profile pic to use based on the hash
                string fakePicNum = "" + nameHash.ToString("000");
                string pictureUrl = PROFILE_PIC_URL_BASE + fakePicNum + ".png";

                //we can't do a simple find/exists for the key becasuse these requests are queued 
                //resulting in created the file in another area of code before the find is called
                //a take my chances way of finding the pic w/ success.. 
                if (ProfilePictures.ContainsKey(pictureUrl))
                {
                    profilePicId = Name;
                    SetupProfilePicture(ProfilePictures[pictureUrl]);
                }
                else
                {
                    SetupProfilePicture(PersistedLogicManager.Instance.profilePicLoading);
                    var requestedName = Name;
                    UnityRunner.Instance.StartCoroutine(LoadProfilePic(pictureUrl, (texture2D) =>
                    {
                        if (Name != requestedName) return;
                        if (ProfilePic == null || !ProfilePic.isActiveAndEnabled)
                            return;

                        if (texture2D != null)
                        {
                            if (!ProfilePictures.ContainsKey(pictureUrl))
                                ProfilePictures[pictureUrl] = texture2D;

                            profilePicId = Name;
                            SetupProfilePicture(texture2D);
                        }
                        else
                        {
                            SetupProfilePicture(PersistedLogicManager.Instance.profilePicLoading);
                            profilePicId = Name;
                            if (!ProfilePictures.ContainsKey(pictureUrl))
                                ProfilePictures[pictureUrl] = null;
                        }
                    }, () =>
                    {
                        if (Name != requestedName) return;
                        SetupProfilePicture(PersistedLogicManager.Instance.profilePicLoading);
                        profilePicId = Name;
                        if (!ProfilePictures.ContainsKey(pictureUrl))
                            ProfilePictures[pictureUrl] = null;
                    }));
                }
            }
        }
    }

    /// <summary>
    /// A deterministic 64-bit hash that adds each character and then multiplies. Overflow wraps
    /// because C# arithmetic is unchecked by default. The same name always yields the same value
    /// across runs, unlike string.GetHashCode, which is not guaranteed stable.
    /// </summary>
    ulong CalculateHash(string str)
    {
        ulong hash = 3074457345618258791ul;
        for (int i = 0; i < str.Length; i++)
        {
            hash += str[i];
            hash *= 3074457345618258799ul;
        }
        return hash;
    }

    /// <summary>
    /// Yields until the request finishes. A failed request is turned into an exception so that a
    /// single catch logs the failure and calls error. An exception thrown by the success callback
    /// itself also lands in that catch and triggers error.
    /// </summary>
    static IEnumerator LoadProfilePic(string url, Action<Texture2D> callback, Action error)
    {
        var www = UnityWebRequestTexture.GetTexture(url);
        yield return www.Send();

        try
        {
            if (UnityWebRequestEx.IsSuccessfulRequest(www))
            {
                if (callback != null)
                {
                    callback(((DownloadHandlerTexture)www.downloadHandler).texture);
                }
            }
            else
            {
                throw new Exception();
            }
        }
        catch
        {
            StatsManager.Instance.LogEvent("TextureDownloadFailed", new Dictionary<string, object>() { { "source", "PlayerImage" } }, false);

            if (error != null)
                error();
        }
    }
}

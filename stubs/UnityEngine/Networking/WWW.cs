// Stand-in for the Unity engine: WWW, the older web request, made on UnityWebRequest (same HTTP, same
// GAME_SERVER_URL rule, failing alike while the device is offline). A coroutine waits on it with
// `yield return www` until it is done.
using System;
using System.Net;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly Networking.UnityWebRequest request;

        public WWW(string url)
        {
            request = Networking.UnityWebRequest.Get(url);
            request.SendWebRequest();
        }

        public WWW(string url, WWWForm form)
        {
            request = Networking.UnityWebRequest.Post(url, form);
            request.SendWebRequest();
        }

        public override bool keepWaiting => !request.isDone;

        public bool isDone => request.isDone;
        public float progress => request.downloadProgress;

        // null on success; "404 Not Found" for an HTTP error; the cause for a failed exchange.
        public string error => request.WwwError;

        public byte[] bytes => request.isDone ? request.downloadHandler.data ?? new byte[0] : new byte[0];
        public string text => request.isDone ? request.downloadHandler.text : "";

        // A new texture from the body at each call, as Unity makes; null when the body is not an image.
        public Texture2D texture => request.isDone ? DecodeTexture(request.downloadHandler.data) : null;

        public void LoadImageIntoTexture(Texture2D tex)
        {
            byte[] body = request.downloadHandler.data;
            if (body != null)
            {
                tex.LoadImage(body);
            }
        }

        internal static Texture2D DecodeTexture(byte[] body)
        {
            if (body == null)
            {
                return null;
            }
            Texture2D tex = new Texture2D(2, 2);
            return tex.LoadImage(body) ? tex : null;
        }

        // Spaces become '+', other reserved characters %XX.
        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

        // No download cache in this stand-in: the version is taken and the URL fetched.
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);

        public void Dispose() => request.Dispose();
    }
}

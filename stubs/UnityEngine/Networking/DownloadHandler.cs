// Stand-in for the Unity engine: the download handlers of UnityWebRequest (buffer, texture, asset bundle).
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        private byte[] body;
        private string contentType;

        internal bool isDone { get; private set; }

        // null when no body was received.
        public byte[] data => GetData();

        public string text => GetText();

        protected virtual byte[] GetData() => body;

        protected virtual string GetText()
        {
            byte[] bytes = GetData();
            return bytes == null || bytes.Length == 0 ? "" : TextEncoding().GetString(bytes);
        }

        // The charset of the reply's Content-Type, UTF-8 by default.
        private Encoding TextEncoding()
        {
            int at = contentType == null ? -1 : contentType.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
            if (at >= 0)
            {
                try
                {
                    return Encoding.GetEncoding(contentType.Substring(at + 8).Split(';')[0].Trim('"', ' '));
                }
                catch (ArgumentException)
                {
                }
            }
            return Encoding.UTF8;
        }

        internal void Receive(byte[] bytes, string type)
        {
            body = bytes == null || bytes.Length == 0 ? null : bytes;
            contentType = type;
        }

        internal void Complete() => isDone = true;

        public virtual void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private Texture2D decoded;

        // Decoded from the body on first use; null when there is no body or it is not an image.
        public Texture2D texture
        {
            get
            {
                if ((object)decoded == null && isDone)
                {
                    decoded = WWW.DecodeTexture(data);
                }
                return decoded;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www) => ((DownloadHandlerTexture)www.downloadHandler).texture;
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        private readonly string bundleName;
        private AssetBundle bundle;

        internal DownloadHandlerAssetBundle(string url)
        {
            bundleName = url.Substring(url.LastIndexOf('/') + 1).Split('?')[0];
        }

        // Made from the body on first use, named like the URL's file (the stand-in's bundles hold no
        // data of their own); null when no body came.
        public AssetBundle assetBundle
        {
            get
            {
                if ((object)bundle == null && isDone && data != null)
                {
                    bundle = new AssetBundle { name = bundleName };
                }
                return bundle;
            }
        }

        public static AssetBundle GetContent(UnityWebRequest www) => ((DownloadHandlerAssetBundle)www.downloadHandler).assetBundle;
    }
}

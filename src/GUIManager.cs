using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared state of the game's screens.
/// </summary>
public static class GUIManager
{
    /// <summary>
    /// The lobby news banners' images, kept by address for the session so each is fetched once.
    /// </summary>
    public class UINewsCaching
    {
        private static UINewsCaching instance;

        private readonly Dictionary<string, Texture2D> images = new Dictionary<string, Texture2D>();

        public static UINewsCaching Instance
        {
            get { return instance ?? (instance = new UINewsCaching()); }
        }

        public bool IsImageAvailable(string path)
        {
            return images.ContainsKey(path);
        }

        public Texture2D GetCachedImage(string path)
        {
            Texture2D image;
            return images.TryGetValue(path, out image) ? image : null;
        }

        /// <summary>
        /// Keeps the image unless one is kept for the address already; returns the one kept.
        /// </summary>
        public Texture2D CacheOrRetrieveImage(string path, Texture2D image)
        {
            Texture2D kept;
            if (!images.TryGetValue(path, out kept))
            {
                images[path] = kept = image;
            }
            return kept;
        }
    }
}

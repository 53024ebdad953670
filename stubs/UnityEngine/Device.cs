// Stand-in for the Unity engine: the device as plain values: Input (no key is ever pressed), SystemInfo,
// Caching (an empty cache of asset bundles), AndroidJavaClass/Object (there is no Java VM here: calls
// answer default values).
using System;

namespace UnityEngine
{
    public enum KeyCode
    {
        Return = 13,
        Escape = 27,
        B = 98,
        L = 108,
        S = 115,
        KeypadEnter = 271
    }

    public enum DeviceOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        FaceUp = 5,
        FaceDown = 6
    }

    public enum DeviceType
    {
        Handheld = 1
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => false;

        /// <summary>
        /// This stub always answers LandscapeLeft, whatever the device; Unity reports the physical
        /// orientation the device is in.
        /// </summary>
        public static DeviceOrientation deviceOrientation => DeviceOrientation.LandscapeLeft;
    }

    public static class SystemInfo
    {
        public static string deviceModel => "Stand-in device";

        public static string deviceName => Environment.MachineName;

        public static DeviceType deviceType => DeviceType.Handheld;

        public static string operatingSystem => Environment.OSVersion.ToString();

        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);

        /// <summary>
        /// This and maxTextureSize below are fixed numbers in this stub, where Unity reads them
        /// from the graphics device.
        /// </summary>
        public static int graphicsMemorySize => 1024;

        public static string graphicsDeviceVersion => "None";

        public static int maxTextureSize => 4096;
    }

    public static class Caching
    {
        public static bool ready => true;

        public static bool IsVersionCached(string url, int version) => false;

        public static bool ClearCache() => true;
    }

    public class AndroidJavaObject : IDisposable
    {
        internal AndroidJavaObject()
        {
        }

        public T Call<T>(string methodName, params object[] args) => default;

        public T GetStatic<T>(string fieldName) => default;

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
        }
    }
}

// Stand-in for the Unity engine: Application, with the folders the host sets (EngineHost), plain values
// for the player, the network as the host leaves it (EngineHost.Offline), OpenURL recorded and Quit
// flagged for the host.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        Android = 11
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    public static class Application
    {
        /// <summary>The host's save folder, made if missing (Unity's always exists).</summary>
        public static string persistentDataPath
        {
            get
            {
                System.IO.Directory.CreateDirectory(EngineHost.PersistentDataPath);
                return EngineHost.PersistentDataPath;
            }
        }

        public static string streamingAssetsPath => EngineHost.StreamingAssetsPath;

        public static string dataPath => EngineHost.DataPath;

        public static RuntimePlatform platform => RuntimePlatform.Android;

        public static string unityVersion => "2018.4.36f1";

        public static bool isPlaying => true;

        public static bool isEditor => false;

        public static NetworkReachability internetReachability => EngineHost.Offline ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;

        public static int targetFrameRate { get; set; } = -1;

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            try
            {
                logMessageReceived?.Invoke(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in a log handler: " + e);
            }
        }

        internal static void Reset() => logMessageReceived = null;

        /// <summary>Opens nothing: the URL is recorded in EngineHost.OpenedUrls.</summary>
        public static void OpenURL(string url) => EngineHost.OpenedUrls.Add(url);

        public static void Quit()
        {
            EngineHost.QuitRequested = true;
            Runtime.Quit();
        }

        public static void LoadLevel(string name) => Runtime.LoadScene(name, false);

        public static AsyncOperation LoadLevelAsync(string levelName) => Runtime.LoadSceneAsync(levelName, false);

        public static AsyncOperation LoadLevelAdditiveAsync(string levelName) => Runtime.LoadSceneAsync(levelName, true);

        /// <summary>A scene's build index is its place in the order the host registered the scenes.</summary>
        public static AsyncOperation LoadLevelAdditiveAsync(int index) => LoadLevelAdditiveAsync(Runtime.scenes.Keys.ElementAt(index));
    }
}

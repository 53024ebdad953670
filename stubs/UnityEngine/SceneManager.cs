// Stand-in for the Unity engine: SceneManager and Scene. A scene is the builder that the host registered
// under its name (EngineHost.RegisterScene); loading it destroys what DontDestroyOnLoad does not keep.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal static readonly Scene dontDestroyOnLoad = new Scene("DontDestroyOnLoad", -1, -1);

        internal Scene(string name, int handle, int buildIndex)
        {
            this.name = name;
            this.handle = handle;
            this.buildIndex = buildIndex;
        }

        internal int handle { get; }

        public string name { get; }

        public int buildIndex { get; }

        public bool IsValid() => handle != 0;
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Runtime.LoadScene(sceneName, false);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => Runtime.LoadScene(sceneName, mode == LoadSceneMode.Additive);

        public static AsyncOperation LoadSceneAsync(string sceneName) => Runtime.LoadSceneAsync(sceneName, false);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Runtime.LoadSceneAsync(sceneName, mode == LoadSceneMode.Additive);

        public static Scene GetActiveScene() => Runtime.activeScene;
    }
}

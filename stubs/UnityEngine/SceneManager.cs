// Stand-in for the Unity engine: SceneManager and Scene. A scene is the builder that the host registered
// under its name (EngineHost.RegisterScene); loading it destroys what DontDestroyOnLoad does not keep.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal static readonly Scene dontDestroyOnLoad = new Scene("DontDestroyOnLoad", -1);

        internal Scene(string name, int handle)
        {
            this.name = name;
            this.handle = handle;
        }

        internal int handle { get; }

        public string name { get; }
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Runtime.LoadScene(sceneName, false);

        public static AsyncOperation LoadSceneAsync(string sceneName) => Runtime.LoadSceneAsync(sceneName, false);

        public static Scene GetActiveScene() => Runtime.activeScene;
    }
}

// Stand-in for the Unity engine: SceneManager (scenes are built by the builders registered with Player) and the
// UnityEngine.UI namespace, which src only imports.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal string m_name;
        public string name => m_name;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { m_name = Engine.activeScene };
        // The load happens at the end of the current frame.
        public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName);
        // Shares a load already requested for the same scene this frame; done once it has happened.
        public static AsyncOperation LoadSceneAsync(string sceneName) => Engine.RequestScene(sceneName);
    }
}

namespace UnityEngine.UI
{
    // Marker so that `using UnityEngine.UI;` compiles; src uses no type from this namespace.
    public static class NamespaceMarker { }
}

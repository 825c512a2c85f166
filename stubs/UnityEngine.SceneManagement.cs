/*
 * Stand-in for the engine's scenes and networking ids (UnityEngine.SceneManagement,
 * UnityEngine.Networking): the active scene, a host-side load that gives each loaded scene a new
 * handle, and the scene id of a networked object.
 */
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int handle { get; internal set; }
    }

    public static class SceneManager
    {
        private static Scene active = new Scene { name = "", handle = 1 };

        public static Scene GetActiveScene() => active;

        // Host-side: the named scene becomes the active one, under a new handle.
        public static void LoadScene(string sceneName) => active = new Scene { name = sceneName, handle = active.handle + 1 };
    }
}

namespace UnityEngine.Networking
{
    public struct NetworkSceneId
    {
        public NetworkSceneId(uint value) => Value = value;

        public uint Value { get; }
    }

    public sealed class NetworkIdentity : MonoBehaviour
    {
        // 0 for an object spawned at run time.
        public NetworkSceneId sceneId { get; set; }
    }
}

// Stand-in for the engine's scene loading (UnityEngine.SceneManagement): one scene, which the host builds, so nothing is loaded.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}

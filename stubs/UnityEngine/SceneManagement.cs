// Stand-in for the Unity engine's scene manager (UnityEngine.SceneManagement): the load happens at the end
// of the frame, when every scene object that is not kept is destroyed and the host builds the named scene.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            Engine.LoadScene(sceneName);
        }
    }
}

// Stand-in for the Unity engine's scene manager: scenes are engine files that are not part of this
// build; a load by name is done at the end of the frame with nothing to add.

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => AsyncOperation.Finish(new AsyncOperation());
    }
}

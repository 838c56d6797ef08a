// Stand-in for the Unity engine: scenes (builders the host registers with Player) and their loading.
using UnityEngine;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly GameObject owner;
        internal Scene(GameObject owner) { this.owner = owner; }
        public string name => owner == null ? null : Player.SceneName(owner);
    }

    public static class SceneManager
    {
        // The load happens at the end of the frame: every object not kept by DontDestroyOnLoad goes, then the builder runs.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            Player.LoadLater(sceneName, op);
            return op;
        }
    }
}

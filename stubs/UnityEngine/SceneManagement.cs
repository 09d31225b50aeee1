// Stand-in for UnityEngine.SceneManagement: scenes are built by the builders registered with StandIn.Loop.
using System;
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public Scene(string name) { this.name = name; }
        public string name { get; }
        public static bool operator ==(Scene a, Scene b) => a.name == b.name;
        public static bool operator !=(Scene a, Scene b) => a.name != b.name;
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => new Scene(Loop.ActiveScene);
        /// <summary>Loads at the end of the frame, as the engine does.</summary>
        public static void LoadScene(string sceneName) => Loop.RequestScene(sceneName);
        internal static void RaiseSceneLoaded(Scene s, LoadSceneMode m)
        {
            if (sceneLoaded == null) return;
            foreach (UnityAction<Scene, LoadSceneMode> h in sceneLoaded.GetInvocationList())
                if (Loop.Live(h.Target)) Loop.Guard(() => h(s, m));
        }
    }
}

namespace UnityEngine.Assertions.Must
{
    // The game's files import this namespace and use nothing of it.
    internal static class MustExtensions { }
}

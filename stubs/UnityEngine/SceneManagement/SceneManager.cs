// Stand-in for UnityEngine.SceneManagement (engine core): scenes are built by code the host registers per name.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal string sceneName;
        internal int index;
        internal bool loaded;

        public string name { get { return sceneName; } }

        public int buildIndex { get { return index; } }

        public bool isLoaded { get { return loaded; } }

        public bool IsValid() { return sceneName != null; }
    }

    public static class SceneManager
    {
        static readonly List<string> names = new List<string>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static string activeName = string.Empty;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Host hook: the code that creates the root objects of a scene. Build index = registration order.</summary>
        public static void RegisterBuilder(string sceneName, Action build)
        {
            if (!names.Contains(sceneName)) names.Add(sceneName);
            builders[sceneName] = build;
        }

        public static Scene GetActiveScene()
        {
            return MakeScene(activeName);
        }

        /// <summary>
        /// Unlike Unity, which gives an invalid Scene when no loaded scene has the name, this stub
        /// returns a valid Scene for any name, with buildIndex -1 if unregistered.
        /// </summary>
        public static Scene GetSceneByName(string name)
        {
            return MakeScene(name);
        }

        static Scene MakeScene(string name)
        {
            return new Scene { sceneName = name, index = names.IndexOf(name), loaded = name.Length > 0 && name == activeName };
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= names.Count)
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded.");
                return;
            }
            LoadScene(names[sceneBuildIndex]);
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        /// <summary>
        /// Unlike Unity, which finishes a load on the next frame, this stub destroys, builds and
        /// raises sceneLoaded before returning.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Action build;
            if (!builders.TryGetValue(sceneName, out build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered (SceneManager.RegisterBuilder).");
                return;
            }
            EngineLoop.RunInitializers(false);
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject root in EngineLoop.Roots())
                {
                    if (!root.dontDestroyOnLoad) EngineLoop.DestroyNow(root);
                }
                activeName = sceneName;
                Time.LevelLoaded();
            }
            try
            {
                build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            UnityAction<Scene, LoadSceneMode> handler = sceneLoaded;
            if (handler != null) handler(MakeScene(sceneName), mode);
            EngineLoop.RunInitializers(true);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        /// <summary>
        /// The load is already complete when this returns, unlike Unity's background load.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            LoadScene(sceneName, mode);
            return new AsyncOperation { isDone = true };
        }

        internal static void ResetScenes()
        {
            activeName = string.Empty;
        }
    }
}

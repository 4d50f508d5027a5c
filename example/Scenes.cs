using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    /// <summary>
    /// Scenes are not written; as the Unity scene files would, each builder creates the scene's root
    /// objects from the game's own classes and sets their serialized references.
    /// </summary>
    public static partial class Scenes
    {
        public const string MainMenu = "0_MainMenu";
        public const string Game = "1_Game";
        public const string Empty = "Empty";

        /// <summary>The screens of the loaded scene, in the order the host prints them.</summary>
        public static readonly List<GameObject> Screens = new List<GameObject>();

        public static void Register()
        {
            SceneManager.RegisterBuilder(MainMenu, () => { Screens.Clear(); BuildMainMenu(); Finish(); });
            SceneManager.RegisterBuilder(Game, () => { Screens.Clear(); BuildGame(); Finish(); });
            // RestartGame's relay scene: it only loads 1_Game again.
            SceneManager.RegisterBuilder(Empty, () => { Screens.Clear(); new GameObject("RestartGame").AddComponent<RestartGame>(); });
        }
    }
}

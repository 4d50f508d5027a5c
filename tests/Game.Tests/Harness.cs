using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in and the game keep static state (one scene, singletons), as Unity does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Each test starts as the host does: an empty world, a fresh data folder, the scenes registered.</summary>
    public abstract class Harness : IDisposable
    {
        protected readonly string DataPath;

        protected Harness()
        {
            EngineLoop.Reset();
            PlayerPrefs.DeleteAll();
            DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            Application.SetPersistentDataPath(DataPath);
            Host.Scenes.Register();
            // Pads plugged in and Steam started by an earlier test are gone.
            foreach (var player in Rewired.ReInput.players.Players)
                player.controllers.Joysticks.Clear();
            Steamworks.LocalSteam.Stop();
        }

        /// <summary>Loads a scene as the host does and runs its first frame.</summary>
        protected static void Load(string scene)
        {
            SceneManager.LoadScene(scene);
            Frames(1);
        }

        protected static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                EngineLoop.Step(Host.Program.FrameStep);
        }

        protected static void Seconds(float seconds) => Host.Program.Run(seconds);

        public void Dispose()
        {
            EngineLoop.Reset();
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}

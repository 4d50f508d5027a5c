using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The start: does the Unity player's part. Registers the scene builders, loads 0_MainMenu and
    /// runs the frame loop at a fixed step, turning typed (or piped) lines into input.
    /// </summary>
    public static class Program
    {
        public const float FrameStep = 1f / 30f;

        public static int Main(string[] args)
        {
            string dataPath = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_DATA_PATH");
            if (string.IsNullOrEmpty(dataPath))
                dataPath = Path.Combine(Path.GetTempPath(), "game-data");
            Boot(dataPath);
            Console.WriteLine("Commands: " + Commands.Help);
            var view = new View();
            view.Print();
            string line;
            while (!EngineLoop.QuitRequested && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                Console.WriteLine("> " + line);
                if (!Commands.Run(line, view))
                    break;
                view.Print();
            }
            return 0;
        }

        /// <summary>What Unity does before the first scene: data folder, scenes, first scene loaded.</summary>
        public static void Boot(string dataPath)
        {
            Directory.CreateDirectory(dataPath);
            Application.SetPersistentDataPath(dataPath);
            Scenes.Register();
            UnityEngine.SceneManagement.SceneManager.LoadScene(Scenes.MainMenu);
            EngineLoop.Step(FrameStep);
        }

        /// <summary>Runs frames for the given game time.</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameStep));
            for (int i = 0; i < frames && !EngineLoop.QuitRequested; i++)
                EngineLoop.Step(FrameStep);
        }

        public static float ParseFloat(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    }
}

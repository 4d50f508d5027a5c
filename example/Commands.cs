using System;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>Typed lines turned into what a player does: pad actions, keys, clicks, waiting.</summary>
    public static class Commands
    {
        public const string Help = "press <player> <action> | hold <player> <action> | release <player> <action> | " +
            "axis <player> <action> <value> | key <KeyCode> | click <button name> | wait <seconds> | status | quit";

        /// <summary>Runs one command line; false when the host should stop.</summary>
        public static bool Run(string line, View view)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string rest = line.Substring(words[0].Length).Trim();
            switch (words[0].ToLowerInvariant())
            {
                case "press":
                    Pad(words).SetButton(words[2], true);
                    Program.Run(Program.FrameStep);
                    Pad(words).SetButton(words[2], false);
                    break;
                case "hold":
                    Pad(words).SetButton(words[2], true);
                    break;
                case "release":
                    Pad(words).SetButton(words[2], false);
                    break;
                case "axis":
                    Pad(words).SetAxis(words[2], Program.ParseFloat(words[3]));
                    break;
                case "key":
                    var key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1], true);
                    Input.SetKey(key, true);
                    Program.Run(Program.FrameStep);
                    Input.SetKey(key, false);
                    break;
                case "click":
                    if (!Click(rest))
                        Console.WriteLine("no active button named '" + rest + "'");
                    break;
                case "wait":
                    Program.Run(Program.ParseFloat(words[1]));
                    return !EngineLoop.QuitRequested;
                case "status":
                    view.PrintStatus();
                    return true;
                case "quit":
                case "exit":
                    return false;
                default:
                    Console.WriteLine("unknown command; " + Help);
                    return true;
            }
            Program.Run(Program.FrameStep);
            return !EngineLoop.QuitRequested;
        }

        static Player Pad(string[] words) => ReInput.players.GetPlayer(int.Parse(words[1]));

        /// <summary>What a mouse click on an active, interactable button does.</summary>
        public static bool Click(string name)
        {
            var button = UnityEngine.Object.FindObjectsOfType<Button>()
                .FirstOrDefault(b => string.Equals(b.gameObject.name, name, StringComparison.OrdinalIgnoreCase));
            if (button == null)
                return false;
            button.OnPointerClick(null);
            return true;
        }
    }
}

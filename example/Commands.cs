using System;
using System.Linq;
using Rewired;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>Typed lines turned into what a player does: pad actions, keys, clicks, waiting; and the devices and Steam around it.</summary>
    public static class Commands
    {
        public const string Help = "press <player> <action> | hold <player> <action> | release <player> <action> | " +
            "axis <player> <action> <value> | key <KeyCode> | click <button name or label> | type <input field> <text> | wait <seconds> | " +
            "pad <player> [Xbox|PlayStation] | steam <user> <friend>... | joinrequest <friend> <room|region|version|hash> | status | quit";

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
                    // No frame passes, as a stick sets both axes at once: a diagonal is never read one axis first.
                    Pad(words).SetAxis(words[2], Program.ParseFloat(words[3]));
                    return true;
                case "key":
                    var key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1], true);
                    Input.SetKey(key, true);
                    Program.Run(Program.FrameStep);
                    Input.SetKey(key, false);
                    break;
                case "click":
                    var button = FindButton(rest);
                    if (button == null)
                        Console.WriteLine("no active button named '" + rest + "'");
                    else
                    {
                        if (!button.interactable)
                            Console.WriteLine("  " + button.name + " is disabled; the click does nothing");
                        button.OnPointerClick(null);
                    }
                    break;
                case "type":
                    if (!Type(words[1], rest.Substring(words[1].Length).Trim()))
                        Console.WriteLine("no active input field named '" + words[1] + "'");
                    break;
                case "pad":
                    Console.WriteLine("  " + PlugInPad(words));
                    break;
                case "steam":
                    LocalSteam.Start(words[1], words.Skip(2));
                    Console.WriteLine("  steam: signed in as " + words[1] + ", friends: " + string.Join(", ", words.Skip(2)));
                    return true;
                case "joinrequest":
                    if (!LocalSteam.Running || LocalSteam.Friend(words[1]).m_SteamID == 0)
                    {
                        Console.WriteLine("  steam: no friend named '" + words[1] + "' (start Steam with: steam <user> <friend>...)");
                        return true;
                    }
                    Callback<GameRichPresenceJoinRequested_t>.Deliver(new GameRichPresenceJoinRequested_t { m_steamIDFriend = LocalSteam.Friend(words[1]), m_rgchConnect = words[2] });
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

        /// <summary>Plugs a pad of a controller type of the glyph table (the first by default) into a player.</summary>
        static string PlugInPad(string[] words)
        {
            var player = Pad(words);
            var row = CSVReader.Read("ControllerGlyphs").FirstOrDefault(r => words.Length < 3 ||
                r["Controller"].StartsWith(words[2], StringComparison.OrdinalIgnoreCase));
            if (row == null)
                return "no pad type '" + words[2] + "' in ControllerGlyphs";
            ReInput.controllers.ConnectJoystick(row["Controller"], new Guid(row["GUID"]), player);
            return row["Controller"] + " plugged into player " + player.id;
        }

        /// <summary>Types text into an active input field as a keyboard does: focusing selects what it holds, each
        /// key replaces the selection or adds one character, and each change fires the field's value-changed event.</summary>
        public static bool Type(string name, string text)
        {
            var field = UnityEngine.Object.FindObjectsOfType<InputField>()
                .FirstOrDefault(f => string.Equals(f.gameObject.name, name, StringComparison.OrdinalIgnoreCase));
            if (field == null)
                return false;
            for (int i = 1; i <= text.Length; i++)
                field.text = text.Substring(0, i);
            return true;
        }

        /// <summary>What a mouse click on an active, interactable button does; found by its name or its label.</summary>
        public static bool Click(string name)
        {
            var button = FindButton(name);
            if (button == null)
                return false;
            button.OnPointerClick(null);
            return true;
        }

        static Button FindButton(string name) =>
            UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(b => string.Equals(b.gameObject.name, name, StringComparison.OrdinalIgnoreCase)) ??
            UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.GetComponentsInChildren<TMP_Text>()
                .Any(t => string.Equals(t.text, name, StringComparison.OrdinalIgnoreCase)));
    }
}

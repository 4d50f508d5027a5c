using System;
using Rewired;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>A match started as a player starts it in the host: title, player select, offline start.</summary>
    public abstract class MatchHarness : Harness
    {
        /// <summary>Runs the menus until the round is on; extra pads 1..n join before the start.</summary>
        protected static void StartMatch(int extraPads = 0)
        {
            Load(Host.Scenes.MainMenu);
            Assert.True(Host.Commands.Click("Start"));
            Frames(1);
            for (int pad = 1; pad <= extraPads; pad++)
                Press(pad, "Submit");
            Assert.True(Host.Commands.Click("StartMatch"));
            Until(() => LoopManager.SingletonInScene != null && LoopManager.Instance.matchTime > 0, 120);
        }

        /// <summary>Presses a Rewired action for one frame, as a pad would.</summary>
        protected static void Press(int player, string action)
        {
            ReInput.players.GetPlayer(player).SetButton(action, true);
            Frames(1);
            ReInput.players.GetPlayer(player).SetButton(action, false);
            Frames(1);
        }

        protected static PlayerCharacter Player => MultiplayerManager.instance.playerCharacters[0];

        /// <summary>The item lies on the floor in front of the player, who presses Interact.</summary>
        protected static void Grab(GrabObject item)
        {
            item.transform.position = Player.transform.position + Player.transform.forward;
            Seconds(0.2f);
            Press(0, "Interact");
            Assert.Same(item, Player.grabbing);
        }

        /// <summary>A key pressed for one frame.</summary>
        protected static void Key(KeyCode key)
        {
            Input.SetKey(key, true);
            Frames(1);
            Input.SetKey(key, false);
            Frames(1);
        }

        /// <summary>Steps frames until the condition holds; fails after the given game seconds.</summary>
        protected static void Until(Func<bool> condition, float seconds)
        {
            int frames = (int)(seconds / Host.Program.FrameStep);
            for (int i = 0; i < frames; i++)
            {
                if (condition())
                    return;
                Frames(1);
            }
            Assert.True(condition(), "condition not met within " + seconds + " s");
        }
    }
}

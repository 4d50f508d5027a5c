using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    /// <summary>Prints what a player would see: scene, screens, texts that change, network, loading.</summary>
    public class View
    {
        string lastScreens, lastNetwork, lastLoading, lastEnd;
        readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        public void Print()
        {
            Changed(ref lastScreens, "scene " + SceneManager.GetActiveScene().name + ", screens: " +
                string.Join(", ", Scenes.Screens.Where(s => s != null && s.activeInHierarchy).Select(s => s.name)));
            Changed(ref lastNetwork, "network: " + Network());
            var ship = Spaceship.Instance;
            if (ship != null && ship.loadingSteps > 0)
                Changed(ref lastLoading, "ship loading: " + Math.Min(ship.loadingStage, ship.loadingSteps) + "/" + ship.loadingSteps);
            Changed(ref lastEnd, End());
            foreach (var label in UnityEngine.Object.FindObjectsOfType<TMP_Text>())
            {
                string key = Path(label.transform), text = label.text ?? "";
                if (text.Length == 0 || (texts.TryGetValue(key, out var old) && old == text))
                    continue;
                texts[key] = text;
                Console.WriteLine("  text " + key + ": " + text.Replace("\n", " / "));
            }
        }

        public void PrintStatus()
        {
            Console.WriteLine("  scene " + SceneManager.GetActiveScene().name + ", time " + Time.time.ToString("0.0") + " s, network: " + Network());
            var loop = LoopManager.SingletonInScene;
            if (loop == null)
                return;
            Console.WriteLine("  credits " + loop.Credits + ", tension " + loop.tensionLevel.ToString("0.00") +
                ", match time " + loop.matchTime.ToString("0.0") + " s, rooms powered " +
                (RoomManager.SingletonInScene != null ? RoomManager.Instance.RoomOnCount + "/" + RoomManager.Instance.RoomCount : "-"));
            if (MultiplayerManager.instance != null)
                foreach (var pc in MultiplayerManager.instance.playerCharacters.Where(p => p != null))
                {
                    var s = pc.playerStamina;
                    Console.WriteLine("  player " + (pc.playerData != null ? pc.playerData.Nickname : pc.name) +
                        (s != null ? ": hunger " + s.currentHunger + ", fatigue " + s.currentFatigue + ", dirt " + s.currentDirtiness : "") +
                        (pc.dead ? ", dead" : "") + (pc.isPassedOut ? ", passed out" : ""));
                }
            Console.WriteLine("  enemies " + UnityEngine.Object.FindObjectsOfType<EnemyAI>().Length + End());
        }

        static string Network()
        {
            string s = PhotonNetwork.OfflineMode ? "offline" : PhotonNetwork.IsConnected ? "connected" : "disconnected";
            if (PhotonNetwork.InRoom)
                s += ", in room " + PhotonNetwork.CurrentRoom.Name + " (" + PhotonNetwork.CurrentRoom.PlayerCount + " players)";
            if (NetworkConnect.instance != null)
                s += ", status " + NetworkConnect.instance.CurrentNetworkStatus;
            return s;
        }

        static string End()
        {
            var ui = SelvoVik.OutOfSpace.UI.UIManager.SingletonInScene;
            if (ui == null)
                return "";
            if (ui.IsUIActive<VictoryUI>())
                return ", VICTORY";
            var over = ui.GetUI<GameOverUI>();
            return over != null && over.gameObject.activeInHierarchy && !(over is VictoryUI) ? ", GAME OVER" : "";
        }

        static void Changed(ref string last, string now)
        {
            if (now == last || now.Length == 0)
                return;
            last = now;
            Console.WriteLine("  " + now.TrimStart(',', ' '));
        }

        static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
    }
}

/*
 * Turns the running game's visible state into console lines for someone watching only text. Each
 * Print call compares every status line and every on-screen label, glyph and achievement card with
 * what it printed last time, and writes only what differs. PrintStatus writes a full snapshot on
 * every call: the network, the match counters, each player's needs and surroundings, and every
 * Roomba, Floomba, pet, alien and egg. Positions are given on the floor plane as (x, z).
 * Directions are given as stick offsets, rotated so that they match MoveHorizontal and
 * MoveVertical input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Reflection;
using Photon.Pun;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    /// <summary>Prints what a player would see: scene, screens, texts and glyphs that change, network, loading; and Steam invites sent.</summary>
    public class View
    {
        /// <summary>
        /// The last line printed for each status kind; Changed compares against these and updates
        /// them, so each starts null and its first non-empty value is always printed.
        /// </summary>
        string lastScreens, lastNetwork, lastLoading, lastEnd;
        /// <summary>
        /// The last text printed for each on-screen object, keyed by the component itself, so two
        /// labels with the same path and text are still tracked apart.
        /// </summary>
        readonly Dictionary<UnityEngine.Object, string> shown = new Dictionary<UnityEngine.Object, string>();
        /// <summary>
        /// How many entries of LocalSteam.Invites have been printed so far; Print prints from this
        /// index to the end of the list and then advances it.
        /// </summary>
        int invitesShown;

        public void Print()
        {
            // Only screens active in the hierarchy are named, and a null slot in Scenes.Screens is
            // skipped instead of throwing.
            Changed(ref lastScreens, "scene " + SceneManager.GetActiveScene().name + ", screens: " +
                string.Join(", ", Scenes.Screens.Where(s => s != null && s.activeInHierarchy).Select(s => s.name)));
            Changed(ref lastNetwork, "network: " + Network());
            var ship = Spaceship.Instance;
            // The loading line needs a ship with a positive step count; the stage is capped at the
            // step count, so stage 12 of 10 steps prints 10/10.
            if (ship != null && ship.loadingSteps > 0)
                Changed(ref lastLoading, "ship loading: " + Math.Min(ship.loadingStage, ship.loadingSteps) + "/" + ship.loadingSteps);
            // End gives an empty string when no end screen is up, and Changed ignores empty
            // strings, so lastEnd is not cleared when the end screen goes away.
            Changed(ref lastEnd, End());
            // TextMeshPro labels, plain UI Text labels (the debug overlay's, the credits') and input fields.
            var labels = UnityEngine.Object.FindObjectsOfType<TMP_Text>().Select(t => ((Component)t, t.text))
                .Concat(UnityEngine.Object.FindObjectsOfType<Text>().Select(t => ((Component)t, t.text)))
                .Concat(UnityEngine.Object.FindObjectsOfType<InputField>().Select(f => ((Component)f, f.text)));
            // Empty texts are skipped without touching the shown map; line breaks become " / " so
            // that each label stays on one console line.
            foreach (var (label, shownText) in labels)
                if (!string.IsNullOrEmpty(shownText))
                    Shown(label, "text", shownText.Replace("\n", " / "));
            foreach (var glyph in UnityEngine.Object.FindObjectsOfType<ControllerGlyph>())
            {
                // Every ControllerGlyph must carry an Image; a sprite named X with key text E
                // prints "X key E", and a missing sprite prints "none".
                var sprite = glyph.GetComponent<Image>().sprite;
                Shown(glyph, "glyph", (sprite != null ? sprite.name : "none") +
                    (glyph.keyboardKeyText != null && !string.IsNullOrEmpty(glyph.keyboardKeyText.text) ? " key " + glyph.keyboardKeyText.text : ""));
            }
            // An achievement card (compendium, progress screen) shows its award framed once achieved, a lock while locked.
            foreach (var card in UnityEngine.Object.FindObjectsOfType<AchievementUIItem>())
                Shown(card, "card", card.title.text + (card.awardFrame.activeSelf ? ": achieved" : card.lockedImage.activeSelf ? ": locked" : ": not achieved"));
            // Invites are only appended here, so everything from invitesShown to the end is new;
            // each prints its Key and Value.
            for (; invitesShown < LocalSteam.Invites.Count; invitesShown++)
                Console.WriteLine("  steam: invited " + LocalSteam.Invites[invitesShown].Key + " with " + LocalSteam.Invites[invitesShown].Value);
            // If the invite list shrank, the counter is pulled back to its size, so invites added
            // after that are printed rather than skipped.
            if (invitesShown > LocalSteam.Invites.Count)
                invitesShown = LocalSteam.Invites.Count;
        }

        /// <summary>Prints what the object shows, when it changed since it was last printed.</summary>
        void Shown(Component thing, string kind, string now)
        {
            // Unchanged text returns early; the first sight of an object always prints, because it
            // has no entry yet.
            if (shown.TryGetValue(thing, out var old) && old == now)
                return;
            shown[thing] = now;
            Console.WriteLine("  " + kind + " " + Path(thing.transform) + ": " + now);
        }

        /// <summary>
        /// Prints every value on every call, with no change tracking; everything after the first
        /// line needs a LoopManager in the scene.
        /// </summary>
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
                    Console.WriteLine("  player " + PlayerName(pc) +
                        (s != null ? ": hunger " + s.currentHunger + ", fatigue " + s.currentFatigue + ", dirt " + s.currentDirtiness : "") +
                        (pc.dead ? ", dead" : "") + (pc.isPassedOut ? ", passed out" : ""));
                    PrintWhere(pc);
                }
            // A Roomba: where it is, the dirt cells of its room, its energy and its base.
            foreach (var r in UnityEngine.Object.FindObjectsOfType<Roomba>())
            {
                // The room is looked up only when a RoomManager is in the scene, and InRoom prints
                // nothing for a null room.
                var room = RoomManager.SingletonInScene != null ? RoomManager.Instance.GetRoomThatContains(r.transform.position, 0) : null;
                // Each Roomba must have an Animator, which is read for its NoBattery parameter.
                Console.WriteLine("  roomba at " + Floor(r.transform.position) + InRoom(room) +
                    ", energy " + r.CurrentEnergy + "/" + r.MaxEnergy + (r.IsRecharging ? ", recharging" : "") +
                    (r.GetComponent<Animator>().GetBool("NoBattery") ? ", no battery" : "") + (r.homeBase != null ? ", base at " + Floor(r.homeBase.transform.position) : ""));
            }
            // A Floomba: where it is, what it holds, its energy, recharging, and its base.
            foreach (var f in UnityEngine.Object.FindObjectsOfType<Floomba>())
                Console.WriteLine("  floomba at " + Floor(f.transform.position) + ", holds " + (f.grabbing != null ? Name(f.grabbing) : "nothing") +
                    ", energy " + f.CurrentEnergy + "/" + f.MaxEnergy + (f.IsRecharging ? ", recharging" : "") + (f.homeBase != null ? ", base at " + Floor(f.homeBase.transform.position) : ""));
            // Pets, aliens and eggs, each with its offset from the nearest player.
            foreach (var pet in UnityEngine.Object.FindObjectsOfType<Pet>())
            {
                // The state machine is a non-public field read by reflection; a state class named
                // DogStateSit would print "Sit", and no state prints "nothing".
                var state = typeof(Pet).GetField("stateMachine", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pet) as SimpleStateMachine.Machine;
                var dog = pet as Dog;
                // Eating is hidden while the pet drinks, so a pet flagged as both prints only
                // "drinking"; a buddy is shown only for a Dog.
                Console.WriteLine("  pet " + Name(pet) + Near(pet.transform) + ", energy " + pet.CurrentEnergy + "/" + pet.MaxEnergy +
                    ", does " + (state?.currentState != null ? state.currentState.GetType().Name.Replace("DogState", "").Replace("PetState", "") : "nothing") +
                    (pet.isResting ? ", resting" : "") + (pet.isEating && !pet.isDrinking ? ", eating" : "") + (pet.isDrinking ? ", drinking" : "") +
                    (dog != null && dog.currentBuddy != null ? ", buddy " + PlayerName(dog.currentBuddy) : "") + (pet.target != null ? ", target " + Name(pet.target) : "") +
                    (pet.homeBase != null ? ", bed at " + Floor(pet.homeBase.transform.position) : ""));
            }
            var aliens = UnityEngine.Object.FindObjectsOfType<EnemyAI>();
            foreach (var alien in aliens)
            {
                var roach = alien as Cockroach;
                var v = alien.Vulnerable;
                // A Cockroach counts as hiding while its hiding particles are active; its target
                // module is then where it hides, and otherwise what it is after.
                bool hiding = roach != null && roach.hidingParticles != null && roach.hidingParticles.gameObject.activeSelf;
                Console.WriteLine("  alien " + Name(alien) + Near(alien.transform) +
                    (roach != null && roach.flying ? ", flying" : "") + (roach != null && roach.insideEgg ? ", inside egg" : "") +
                    (v != null && v.isStunned ? ", stunned " + v.stunStage + "/" + v.maxStunStages : "") +
                    (hiding ? ", hiding" + (alien.TargetModule != null ? " in " + Name(alien.TargetModule) : "") : alien.TargetModule != null ? ", after " + Name(alien.TargetModule) : "") +
                    (alien.scared > 0 ? ", scared" : "") + (alien.taunted ? ", taunted" : "") + (alien.inactive ? ", inactive" : ""));
            }
            // spawnTimer is printed as seconds to the next stage; a flying-cockroach egg also
            // names the roach it holds, and a door the egg sits on is named.
            foreach (var egg in UnityEngine.Object.FindObjectsOfType<Egg>())
                Console.WriteLine("  egg " + Name(egg) + Near(egg.transform) + ", next stage in " + Num(egg.spawnTimer) + " s" +
                    (egg is EggCockroachFlying flyer && flyer.roach != null ? ", holds " + Name(flyer.roach) : "") + (egg.door != null ? ", on " + Name(egg.door) : ""));
            // The count covers all EnemyAI objects found above, whether or not they are inactive,
            // followed by the end state if there is one.
            Console.WriteLine("  enemies " + aliens.Length + End());
        }

        /// <summary>Where a player stands, what it holds and has in reach, and what its room holds, with the
        /// offsets a user walks with: right is MoveHorizontal +1, up is MoveVertical +1.</summary>
        static void PrintWhere(PlayerCharacter pc)
        {
            // Up to three things in reach are gathered, each null when absent and then filtered
            // out; the sequence is lazy, so Any and Join each evaluate it again.
            var reach = pc.grabTrigger;
            var inReach = new[] { reach != null && reach.grabObject != null ? Name(reach.grabObject) : null,
                reach != null && reach.activationTrigger != null ? "module " + Name(reach.activationTrigger.constructable) : null,
                pc.characterInReach != null ? "player " + Name(pc.characterInReach) : null }.Where(n => n != null);
            // The player's room as Character.GetCurrentRoom finds it, without keeping it.
            var room = RoomManager.SingletonInScene != null ? RoomManager.Instance.GetRoomThatContains(pc.transform.position) ?? pc.lastRoom : null;
            Console.WriteLine("    at " + Floor(pc.transform.position) + InRoom(room) + ", facing " + Stick(pc.transform.forward) +
                ", holds " + (pc.grabbing != null ? Name(pc.grabbing) : "nothing") + ", in reach: " + (inReach.Any() ? string.Join(", ", inReach) : "nothing"));
            // A held box's workstation as the grid under it shows it: green where it can be built.
            var grid = UnityEngine.Object.FindObjectsOfType<GridHUD>().FirstOrDefault(h => h.whoIsConstructing == pc && h.constructable != null);
            if (grid != null)
                Console.WriteLine("    placing " + Name(grid.constructable) + Offset(pc, grid.constructable.transform) + (grid.canBuild ? ", can be built" : ", can't be built there"));
            // With no room there is nothing to list dirt, items, modules or outlets against, so
            // the rest is skipped.
            if (room == null)
                return;
            // The room's dirty cells, nearest first, as right/up offsets from the player.
            var dirt = room.DirtPositions().Select(c => PaintDirtManager.Instance.CellToWorldPosition(c) - pc.transform.position)
                .OrderBy(d => d.sqrMagnitude).Select(d => ToStick(d)).Select(d => Num(d.x) + "/" + Num(d.z));
            if (dirt.Any())
                Console.WriteLine("    dirty cells (right/up): " + string.Join(" ", dirt));
            // An item is in the room of the floor cell it lies on; what lies outside every room (the
            // porch before the entrance) is listed for every room.
            var items = UnityEngine.Object.FindObjectsOfType<GrabObject>()
                .Select(g => (thing: (Component)g, rooms: new[] { RoomManager.Instance.GetRoomThatContains(g.transform.position, 0) }));
            // GetCurrentRoom returns an array, so a module is listed for the player's room when
            // any of its entries matches.
            var modules = UnityEngine.Object.FindObjectsOfType<Constructable>().Select(c => (thing: (Component)c, rooms: c.GetCurrentRoom()));
            Console.WriteLine("    items: " + Listed(pc, room, items));
            Console.WriteLine("    modules: " + Listed(pc, room, modules));
            // The floor outlets a workstation that needs power is built on.
            var outlets = UnityEngine.Object.FindObjectsOfType<PowerOutlet>()
                .Select(o => (thing: (Component)o, rooms: new[] { RoomManager.Instance.GetRoomThatContains(o.transform.position, 0) }));
            Console.WriteLine("    outlets: " + Listed(pc, room, outlets));
        }

        /// <summary>
        /// A thing is listed when one of its rooms is the player's or all of them are null, the
        /// latter marked "outside rooms"; an empty array also passes All, so it counts as outside.
        /// </summary>
        static string Listed(PlayerCharacter pc, ShipRoom room, IEnumerable<(Component thing, ShipRoom[] rooms)> things) =>
            string.Join("; ", things.Where(t => t.rooms.Contains(room) || t.rooms.All(r => r == null))
                .Select(t => Name(t.thing) + (t.thing is ModuleDoor door && door.IsOpened ? " (open)" : "") + (t.rooms.Contains(room) ? "" : " outside rooms") + Offset(pc, t.thing.transform)));

        /// <summary>Where a thing is, its room, and its offset from the nearest player.</summary>
        static string Near(Transform t)
        {
            var room = RoomManager.SingletonInScene != null ? RoomManager.Instance.GetRoomThatContains(t.position, 0) : null;
            // The nearest player is found by squared distance, and ties keep list order because
            // OrderBy is stable; with no players pc is null and the offset part is dropped.
            var pc = MultiplayerManager.instance != null ? MultiplayerManager.instance.playerCharacters.Where(p => p != null)
                .OrderBy(p => (p.transform.position - t.position).sqrMagnitude).FirstOrDefault() : null;
            return " at " + Floor(t.position) + (room != null ? " in " + room.name : "") +
                (pc != null ? ", " + Stick(t.position - pc.transform.position) + " of " + PlayerName(pc) : "");
        }

        /// <summary>
        /// Measured from the given player, not from the nearest one as in Near.
        /// </summary>
        static string Offset(PlayerCharacter pc, Transform t) => " at " + Floor(t.position) + ", " + Stick(t.position - pc.transform.position);

        /// <summary>A floor direction as the stick moves along it: right is MoveHorizontal +1, up is MoveVertical +1.</summary>
        static string Stick(Vector3 d)
        {
            var stick = ToStick(d);
            return Num(stick.x) + " right " + Num(stick.z) + " up";
        }

        /// <summary>
        /// Applies the inverse of a 45-degree yaw: world (1, 0, 0) becomes about (0.71, 0, 0.71),
        /// and world (1, 0, 1) becomes about (0, 0, 1.41), which prints "0.0 right 1.4 up".
        /// </summary>
        static Vector3 ToStick(Vector3 d) => Quaternion.Inverse(Quaternion.Euler(0f, 45f, 0f)) * d;

        /// <summary>
        /// Invariant culture keeps a dot as the decimal separator whatever the machine's locale,
        /// with one decimal place, so 2 prints "2.0".
        /// </summary>
        static string Num(float f) => f.ToString("0.0", CultureInfo.InvariantCulture);

        // A room dirty enough for eggs is "dirty"; swept clean after that, its floor shines.
        static string InRoom(ShipRoom room)
        {
            if (room == null)
                return "";
            int dirt = room.DirtPositions().Count;
            // Shine counts only when the room has no dirt and the floor material's _ShineProgress
            // is above zero; the floor object must carry a MeshRenderer.
            bool shines = dirt == 0 && room.floorParent.GetComponent<MeshRenderer>().material.GetFloat("_ShineProgress") > 0f;
            return " in " + room.name + " (dirt cells " + dirt + (room.IsDirty ? ", dirty" : "") + (shines ? ", shines" : "") + ")";
        }

        /// <summary>
        /// Only x and z are printed; the height is dropped.
        /// </summary>
        static string Floor(Vector3 p) => "(" + Num(p.x) + ", " + Num(p.z) + ")";

        static string PlayerName(PlayerCharacter pc) => pc.playerData != null ? pc.playerData.Nickname : pc.name;

        /// <summary>
        /// Drops Unity's "(Clone)" suffix, so an instantiated object reads like its prefab.
        /// </summary>
        static string Name(Component c) => c.name.Replace("(Clone)", "");

        static string Network()
        {
            // Offline mode is checked first, so an offline session reads "offline" whatever
            // IsConnected says.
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
            // Victory is checked first, and the game-over test below excludes a VictoryUI
            // instance, so a victory screen is never reported as game over.
            if (ui.IsUIActive<VictoryUI>())
                return ", VICTORY";
            var over = ui.GetUI<GameOverUI>();
            return over != null && over.gameObject.activeInHierarchy && !(over is VictoryUI) ? ", GAME OVER" : "";
        }

        static void Changed(ref string last, string now)
        {
            // Equal or empty strings print nothing; leading commas and spaces are trimmed on
            // output, so End's ", VICTORY" prints as "VICTORY".
            if (now == last || now.Length == 0)
                return;
            last = now;
            Console.WriteLine("  " + now.TrimStart(',', ' '));
        }

        /// <summary>
        /// Recurses up to the root and joins the names root first, as in "Canvas/Menu/Title".
        /// </summary>
        static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
    }
}

using System;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>Jobs of the ship's creatures: eggs, aliens, weapons, the dog and the robots.</summary>
    public class CreatureJobTests : MatchHarness
    {
        static PlayerCharacter Player => MultiplayerManager.instance.playerCharacters[0];

        /// <summary>An alien hatched the way an egg makes it, a step in front of the player.</summary>
        static Cockroach SpawnAlien(Vector3 position)
        {
            var alien = PhotonNetwork.InstantiateSceneObject("Enemy_AlienCockroach", position, Quaternion.identity).GetComponent<Cockroach>();
            SpawnManager.Instance.Enemies.Add(alien);
            Frames(12);
            return alien;
        }

        /// <summary>The lit room the crew starts in.</summary>
        static ShipRoom StartRoom => ModuleManager.Instance.Modules.First(m => m is ModuleEnergyCore && !m.IsDirty).currentRoom;

        /// <summary>Runs an animator state as Unity's animator would, until the condition holds.</summary>
        static void RunState<T>(Animator animator, Func<bool> until, float seconds) where T : StateMachineBehaviour
        {
            var state = ScriptableObject.CreateInstance<T>();
            state.OnStateEnter(animator, default, 0);
            Until(() => { state.OnStateUpdate(animator, default, 0); return until(); }, seconds);
            state.OnStateExit(animator, default, 0);
        }

        /// <summary>The engine reports the item in the grab trigger; the pad presses Interact.</summary>
        static void Grab(GrabObject item)
        {
            item.transform.position = Player.transform.position + Player.transform.forward;
            Player.grabTrigger.SendMessage("OnTriggerStay", item.GetComponent<Collider>());
            Frames(1);
            Press(0, "Interact");
            Assert.Same(item, Player.grabbing);
        }

        [Fact]
        public void EggWavesRoomEggsAndVentShafts()
        {
            StartMatch();
            var shaft = Object.FindObjectOfType<ModuleVentilationShaft>();

            Until(() => Object.FindObjectOfType<EggCockroachSpawn>() != null, 90);
            Until(() => SpawnManager.Instance.Enemies.Count > 0, 40);
            Assert.IsType<Cockroach>(SpawnManager.Instance.Enemies[0]);

            Until(() => shaft.IsDirty, 120);
            Assert.Equal(shaft.gooStages, shaft.currStage);
            var tube = shaft.transform.Find("Duct/MESH_Duct/MESH_DuctTube").GetComponent<MeshRenderer>().material;
            Until(() => tube.GetFloat("_Spit") > 0, 30);

            Until(() => Object.FindObjectsOfType<EggCockroachSpawn>().Any(e => e.door != null), 80);
        }

        [Fact]
        public void AlienBehaviour()
        {
            StartMatch();
            var alien = SpawnAlien(StartRoom.centeredPosition);
            Assert.NotNull(alien.TargetModule);
            var module = alien.TargetModule;

            RunState<CockroachStateMove>(alien.animator, () => alien.animator.GetBool("ToggleHide"), 30);
            RunState<CockroachStateHide>(alien.animator, () => module.IsDirty, 30);

            // SpawnManager mutates a crawler into a flyer through its egg.
            alien.Evolve();
            Seconds(0.5f);
            Assert.True(alien.insideEgg);
            Assert.False(alien.gameObject.activeSelf);
            Until(() => alien.flying && alien.gameObject.activeSelf, 20);

            alien.photonView.RPC("CleanRPC", RpcTarget.All, true);
            Seconds(1.1f);
            alien.photonView.RPC("CleanRPC", RpcTarget.All, true);
            Assert.True(alien.Vulnerable.isStunned);
            Assert.True(alien.GetComponent<GrabObjectEnemy>().enabled);

            alien.photonView.RPC("TakeDamage", RpcTarget.All, 3);
            Frames(2);
            Assert.True(alien == null);
            Assert.DoesNotContain(alien, SpawnManager.Instance.Enemies);
        }

        [Fact]
        public void Weapons()
        {
            StartMatch();
            var blaster = PhotonNetwork.Instantiate("GrabObject_Blaster", Vector3.zero, Quaternion.identity).GetComponent<RangedWeapon>();
            Frames(1);
            Grab(blaster);
            Frames(5);
            Vector3 hit = blaster.projectileSpawnPoint.position + blaster.transform.forward * blaster.range;
            var alien = SpawnAlien(hit);
            var health = typeof(Vulnerable).GetField("health", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Player.rewiredPlayer.SetButton("UseItem", true);
            Until(() => (int)health.GetValue(alien.Vulnerable) < 3, 3);
            Player.rewiredPlayer.SetButton("UseItem", false);
            Frames(2);

            var bomb = PhotonNetwork.Instantiate("GrabObject_Bomb", Vector3.zero, Quaternion.identity).GetComponent<ThrowWeapon>();
            Frames(1);
            Press(0, "Drop");
            Grab(bomb);
            Player.rewiredPlayer.SetButton("UseItem", true);
            Until(() => Player.grabbing == null, 3);
            Player.rewiredPlayer.SetButton("UseItem", false);
            alien.transform.position = bomb.transform.position;
            Seconds(bomb.explodeIn + 0.2f);
            Assert.True(bomb == null);
            Assert.True(alien == null);
        }
    }
}

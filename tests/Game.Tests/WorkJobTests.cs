using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>Jobs of the ship's work: cleaning, shopping, building, power, workstations, food and rest.</summary>
    public class WorkJobTests : MatchHarness
    {
        readonly ITestOutputHelper o;
        public WorkJobTests(ITestOutputHelper o) { this.o = o; }

        static PlayerCharacter Player => MultiplayerManager.instance.playerCharacters[0];

        static ShipRoom Entrance => Object.FindObjectsOfType<ShipRoom>().First(r => r.isSpaceshipEntrance);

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
        public void CleanDirtWithTheBroom()
        {
            StartMatch();
            var room = Entrance;
            Grab(Object.FindObjectOfType<Broom>());
            // Alien stains as a sleeping room gets them, enough for a trash bag.
            room.RandomizeDirt(3);
            Frames(2);
            int dirty = room.DirtPositions().Count;
            o.WriteLine("dirty " + dirty);

            var dummy = Player.charAnimator.gameObject;
            for (int sweep = 0; sweep < 200 && room.DirtPositions().Count > 0; sweep++)
            {
                Player.transform.position = room.DirtWorldPosition()[0] - Player.transform.forward * 0.5f;
                dummy.SendMessage("OnAnimationAttack");
                Frames(2);
            }
            Assert.Empty(room.DirtPositions());
            Assert.Contains(Object.FindObjectsOfType<GrabObject>(), g => g.name.StartsWith("GrabObject_Trash"));
            Seconds(1.5f);
            Assert.False(room.IsDirty);
            Assert.True(room.floorParent.GetComponent<MeshRenderer>().material.GetFloat("_ShineProgress") > 0);
        }
    }
}

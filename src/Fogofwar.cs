/*
 * Decides every tenth of a second whether a ship room is shown fully fogged, half fogged or clear,
 * through a FogMaskManager it adds to its own object. Full fog needs a non-corridor room whose
 * core is off, with no player inside and every door closed, and a short delay must pass first.
 * Turning full fog on or off adds tension each time, and turning it off also reports the room as
 * opened to the RoomManager.
 */
using UnityEngine;
using UnityEngine.UI;

public class FogofWar : MonoBehaviour
{
	private ShipRoom room;

	private Renderer renderer;

	public bool fogofWarActive;

	private FogMaskManager fogMaskManager;

	private float timer;

	private float updateTimer;

	private bool isRoom;
	private bool isPlayerInside;
	private bool isRoomDisabled;
	private bool isDoorOpen;

	private void Start()
	{
		fogMaskManager = gameObject.AddComponent<FogMaskManager>();

		room = GetComponentInParent<ShipRoom>();
		renderer = GetComponent<Renderer>();

		// Registers itself on the parent room; an object with no ShipRoom parent never becomes
		// fully fogged.
		if (room != null)
			room.fogofWar = this;
	}

	private void Update()
	{
		// Frames add their deltaTime until the total passes 0.1, and the next frame runs the check
		// and resets the total; at 60 fps that is about every eighth frame.
		if (updateTimer > 0.1f)
		{
			updateTimer = 0;
		}
		else
		{
			updateTimer += Time.deltaTime;
			return;
		}
		
		isRoom = room != null;
		isRoomDisabled = false;
		isPlayerInside = false;
		isDoorOpen = false;

		if (isRoom)
		{
			isRoomDisabled = room.styleType != RoomStyleType.Corridor && room.roomCore != null && !room.roomCore.isOn;
			isPlayerInside = room.HasAnyPlayerInside();
			isDoorOpen = room.spaceshipDoors.Exists(obj => obj.IsOpened) || (room.isSpaceshipEntrance && room.entranceDoor.IsOpened);
		}
		
		bool conditions = isRoom && isRoomDisabled && !isPlayerInside && !isDoorOpen;

		if (conditions)
		{
			// We're waiting half a second to prevent what's happening when you disconnect the power
			//		in a room while the fog is reconnected and lets you see setitem and one item in the room
			timer -= Time.deltaTime;
			if (timer < 0 && !fogofWarActive)
			{
				fogofWarActive = true;
				Singleton<LoopManager>.Instance.AddTensionLevel(GameValues.Instance.roomIsDeactivatedTension);
			}
		}
		else
		{
			if (fogofWarActive)
			{
				Singleton<RoomManager>.Instance.RoomOpened(room);
				Singleton<LoopManager>.Instance.AddTensionLevel(GameValues.Instance.roomIsActivatedTension);
			}
			fogofWarActive = false;
			// The delay is rearmed every time the full-fog conditions fail.
			timer = 0.5f;
		}

		if (fogofWarActive)
		{
			fogMaskManager.ChangeFog(FogMaskManager.States.Full);
			HideEveryBalloonInRoom();
		}
		else if (room != null && room.roomCore != null && !room.roomCore.isOn)
		{
			// Half fog covers a room whose core is off but that misses full fog, such as a
			// corridor or a room with a player inside.
			fogMaskManager.ChangeFog(FogMaskManager.States.Half);
			ballonsHidden = false;
		}
		else
		{
			fogMaskManager.ChangeFog(FogMaskManager.States.None);
			ballonsHidden = false;
		}
	}

	private bool ballonsHidden = false;

	void HideEveryBalloonInRoom()
	{
		// Hides the balloons only once per full-fog period; the Half and None branches reset the
		// flag.
		if (ballonsHidden) return;
		ballonsHidden = true;

		foreach (var constructable in room.constructablesInRoom)
		{
			if (constructable is Module)
			{
				Module module = constructable as Module;

				module.HideAllBalloons();
			}
		}
	}
}

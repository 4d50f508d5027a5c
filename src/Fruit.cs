/*
 * A grabbable food item eaten over time. StartUse begins eating and takes 3 hunger at once, Update
 * counts up to the configured eat time, and then Eat applies the item's hunger recovery. A clean
 * portrait module in the eater's room adds a bonus and also feeds the other players and the pets
 * in that room. Each Eat spends one charge; the last charge ungrabs the item and has its owner
 * destroy it, and otherwise only the next charge's model stays visible.
 */
using FMODUnity;
using Photon.Pun;
using Sirenix.OdinInspector;
using UnityEngine;

public class Fruit : GrabObject
{
	[SerializeField, EventRef, FoldoutGroup("Audio", 1)]
	private string eatingSFX;

	/// <summary>
	/// Number of eats left; chargesGO holds one model per charge, and the one at index charges - 1
	/// is shown.
	/// </summary>
	public int charges = 1;

	public System.Collections.Generic.List<GameObject> chargesGO = new System.Collections.Generic.List<GameObject>();
	private int hungerRecovery;

	private float eatTime;

	private bool isEating;
	private float timer;

	private bool hasEaten;

	public override int grabPriority
	{
		get { return 3; }
	}

	public override void Update()
	{
		base.Update();

		// hasEaten stops Eat from running again on later frames before the charge state resets.
		if (isEating && !hasEaten && whoIsGrabbing)
		{
			timer += Time.deltaTime;
			if (timer > eatTime)
			{
				Eat();
			}
		}
	}

	public override void Start()
	{
		base.Start();
	}

	private void Awake()
	{
		// Recovery is chosen once from the id. An id containing "Chicken" is checked before
		// "Salad", and any other id uses the fruit value; all items share the same eat time.
		if (ObjectId.Contains("Chicken"))
			hungerRecovery = GameValues.Instance.ChickenHungerRecovery;
		else if (ObjectId.Contains("Salad"))
			hungerRecovery = GameValues.Instance.SaladHungerRecovery;
		else
			hungerRecovery = GameValues.Instance.FruitHungerRecovery;
		eatTime = GameValues.Instance.FruitEatTime;
	}

	[PunRPC]
	public void Eat()
	{
		isEating = false;
		Character c = whoIsGrabbing;
		if (c == null)
			return;

		hasEaten = true;
		PlayerStats player = c.GetComponent<PlayerStats>();
		int baseRecovery = hungerRecovery;
		// Hunger is lowered by passing the negated recovery; a recovery of zero skips every bonus
		// but still spends a charge.
		if (hungerRecovery != 0)
		{
			if (c.doubleNextFood)
			{
				// Doubles the field for this charge only; it is restored once the recovery has
				// been applied.
				hungerRecovery *= 2;
			}
			// The double-food flag is used up by this eat whether or not it was set.
			c.doubleNextFood = false;
			player.UpdateHunger(-hungerRecovery);

			ShipRoom currentRoom = c.GetCurrentRoom();
			if (currentRoom != null)
			{
				ModulePortraits mp = currentRoom.constructablesInRoom.Find(obj => obj is ModulePortraits && !obj.IsDirty) as ModulePortraits;
				if (mp != null)
				{
					// Portrait bonus on top of the base recovery: for example, a recovery of 10
					// with a buff of 0.5 removes another 5, rounded to an int.
					player.UpdateHunger(-Mathf.RoundToInt(hungerRecovery * (float)GameValues.Instance.portraitBuffToPlayer));
					GameObject particle = Instantiate(Resources.Load<GameObject>("FX_Passive_HungryReduction_Portraits"), mp.storeTransform);
					particle.transform.localPosition = Vector3.zero;
					particle.transform.localScale = Vector3.one;
					particle.transform.rotation = Quaternion.identity;
					Destroy(particle, 2);

					foreach (var otherPlayer in MultiplayerManager.instance.playerCharacters)
					{
						// The eater is excluded by comparing stamina components; only players in
						// the same room get the share.
						if (otherPlayer.playerStamina != player && otherPlayer.GetCurrentRoom() == currentRoom)
						{
							otherPlayer.playerStamina.UpdateHunger(-Mathf.RoundToInt(hungerRecovery * (float)GameValues.Instance.portraitRecoveryToOtherPlayers));
							GameObject particle2 = Instantiate(Resources.Load<GameObject>("FX_Passive_HungryReduction_Player"), otherPlayer.transform);
							particle2.transform.localPosition = Vector3.zero;
							particle2.transform.localScale = Vector3.one;
							particle2.transform.rotation = Quaternion.identity;
							Destroy(particle2, 2);
						}
					}
					
					foreach (Pet pet in Pet.pets)
					{
						if (pet.lastRoom == currentRoom)
						{
							// Pets last seen in this room gain ten times the recovery as energy,
							// so a recovery of 10 gives 100.
							pet.currentEnergy += Mathf.RoundToInt(hungerRecovery * 10f);
							GameObject particle2 = Instantiate(Resources.Load<GameObject>("FX_Passive_HungryReduction_Player"), pet.transform);
							particle2.transform.localPosition = Vector3.zero;
							particle2.transform.localScale = Vector3.one;
							particle2.transform.rotation = Quaternion.identity;
							Destroy(particle2, 2);
						}
					}
				}
			}
		}
		// Restores the undoubled value, so the next charge starts from the configured recovery.
		hungerRecovery = baseRecovery;
		charges--;
		if (c.photonView.IsMine)
			c.charAnimator.SetBool("Eating", false);
		c.autoPress = false;
		if (charges <= 0)
		{
			Ungrab();
			// Only the owning client issues the network destroy; the other clients just ungrab.
			if (photonView.IsMine)
			{
				Destroy();
			}
		}
		else
		{
			hasEaten = false;
			for (int i = 0; i < chargesGO.Count; i++)
			{
				// For example, with three models and charges going from 3 to 2, only chargesGO[1]
				// stays active.
				chargesGO[i].SetActive(i == charges - 1);
			}
		}

		isBeingUsed = false;
	}

	[PunRPC]
	void Destroy()
	{
		if (photonView.IsMine)
			PhotonNetwork.Destroy(photonView);
	}

	[PunRPC]
	public override void StartUse(Vector3 direction, PhotonMessageInfo info)
	{
		// While an eat is in progress, a repeated StartUse neither restarts the timer nor takes
		// another 3 hunger.
		if (!isEating)
		{
			timer = 0;
			isEating = true;
			whoIsGrabbing.playerStamina.UpdateHunger(-3);
			AudioManager.PlayOneShot(eatingSFX, transform.position);
			whoIsGrabbing.charAnimator.SetBool("Eating", true);
			whoIsGrabbing.autoPress = true;
		}
		base.StartUse(direction, info);
	}

	protected override void OnUngrab()
	{
		// Clears the grabber's eating state and resets progress, so a later grab starts eating
		// from zero.
		if (whoIsGrabbing)
		{
			whoIsGrabbing.charAnimator.SetBool("Eating", false);
			whoIsGrabbing.autoPress = false;
		}
		timer = 0f;
		hasEaten = false;
		isEating = false;
		isBeingUsed = false;
	}

	[PunRPC]
	public override void StopUse(PhotonMessageInfo info)
	{
	}
}

/*
 * Pet module that spawns a networked pet at the bed center the first time construction starts and
 * reactivates it on later builds; deconstruction hides it. In Awake the owner picks a random
 * unlocked material index and sends it to all clients, so every client stores the same material.
 * After spawning, the owner calls SetPetMaterial on all clients, which registers the pet and
 * paints it with that material. Each frame a fruit balloon is shown while the pet rests and is not
 * eating.
 */
using System;
using UnityEngine;
using Photon.Pun;
using FMOD.Studio;
using ES3Types;
using FMODUnity;
using Sirenix.OdinInspector;

public class ModulePets : Module {
    [TitleAttribute("Pets")]
    public GameObject petPrefab;
    public Transform bedCenter;
    public Transform bedFront;
    public Pet pet;
    [HideInInspector]
    public Material material;

    void SpawnPet() {
        if(photonView.IsMine) {
            // The module's ViewID goes with the instantiation data so the spawned pet can find its
            // bed.
            object[] data = new object[] { photonView.ViewID };
            pet = PhotonNetwork.InstantiateSceneObject(petPrefab.name, bedCenter.position, storeTransform.rotation, 0, data).GetComponent<Pet>();
            // The material RPC is sent after GetRandomMaterial was sent in Awake, so material is
            // already set when this arrives.
            photonView.RPC("SetPetMaterial", RpcTarget.All);
        }
    }
    protected override void Awake() {
        base.Awake();
        if(photonView.IsMine) {
            int materialIndex = this.GetComponent<RandomMaterial>().GetRandomUnlockedIndex();
            photonView.RPC("GetRandomMaterial", RpcTarget.All, materialIndex);
        }
    }
    [PunRPC]
    public void SetPetMaterial() {
        // Clients that did not spawn the pet have no reference to it, so they look up a Pet in the
        // scene.
        if(!pet) {
            pet = GameObject.FindObjectOfType<Pet>();
        }
        Pet.pets.Add(pet);
        Renderer[] renderers = pet.characterModel.GetComponentsInChildren<Renderer>();
        foreach(Renderer renderer in renderers) {
            renderer.material = material;
        }
    }
    [PunRPC]
    public void GetRandomMaterial(int index) {
        material = GetComponent<RandomMaterial>().materials[index];
    }

    public override void OnConstructionStart() {
        if(pet == null) {
            SpawnPet();
        } else {
            // A pet that already exists is moved back to the bed and shown instead of being
            // spawned again.
            pet.transform.position = bedCenter.position;
            pet.gameObject.SetActive(true);
        }
    }
    protected override void Update() {
        base.Update();
        if(pet != null) {
            if(pet.isResting && !pet.isEating) {
                tooltipBalloon.ShowBalloon("Object-Fruit");
            } else {
                tooltipBalloon.HideBalloon("Object-Fruit");
            }
        }
    }
    public override void OnConstruct() {
        AudioManager.PlayOneShot("event:/02_UI/04_Item_Build_Complete/pet_build_complete", transform.position);
    }
    public override void OnDeconstruct() {
        // The pet is hidden and parked at the bed so a later OnConstructionStart finds it in
        // place.
        if(pet != null) {
            pet.gameObject.SetActive(false);
            pet.transform.position = bedCenter.position;
        }
    }
}

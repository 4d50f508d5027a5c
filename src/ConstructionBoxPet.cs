/*
 * Pet variant of ConstructionBox: once its constructable is known, it paints every renderer under
 * petRendererParent with the ModulePets material a single time, and when construction starts it
 * swaps the pet mesh for the plain box mesh.
 */
using FMODUnity;
using Photon.Pun;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

public class ConstructionBoxPet : ConstructionBox {
    public GameObject petMesh;
    public GameObject petRendererParent;
    public GameObject commonBoxMesh;
    bool materialReady;

    public override void OnConstructionStart() {
        petMesh.SetActive(false);
        commonBoxMesh.SetActive(true);
    }

    public override void Start() {
        base.Start();
    }
    public override void Update() {
        base.Update();

        // Waits until a constructable is linked, which can happen after Start; calling OnUngrab
        // then applies the upright rotation lock from the start.
        if (!materialReady && constructable) {
            //Set the material of the pet.
            Renderer[] rendererChildren = petRendererParent.GetComponentsInChildren<Renderer>();
            foreach (Renderer renSingle in rendererChildren) {
                renSingle.material = (constructable as ModulePets).material;
            }

            materialReady = true;
            OnUngrab();
        }
    }

    [PunRPC]
    protected override void OnGrab() {
        Rigidbody rb = GetComponent<Rigidbody>();

        // Dog boxes lose their rotation lock while held.
        if (rb != null && constructable.boxType == BoxType.Dog) {
            rb.constraints = RigidbodyConstraints.None;
        }
    }

    [PunRPC]
    protected override void OnUngrab() {
        Rigidbody rb = GetComponent<Rigidbody>();

        if (rb != null && constructable.boxType == BoxType.Dog) {
            // On release a dog box is levelled to its yaw and kept upright by freezing X and Z
            // rotation.
            transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);
            rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
        }
    }
}

/*
 * Shows a rest-boost effect on the nightstand while a bed or couch in the same room has a user,
 * checking every frame. The effect is spawned once under modelReference and destroyed when no user
 * remains, so it can be spawned again later.
 */
using UnityEngine;

public class ModuleNightstand: Module {
    GameObject effect;

    protected override void Update() {
        base.Update();
        bool isUsingEffect = false;
        if(currentRoom != null) {
            foreach(Constructable item in currentRoom.constructablesInRoom) {
                if(item is ModuleBed || item is ModuleCouch) {
                    // The scan stops at the first bed or couch that has a user, since one is
                    // enough to show the effect.
                    if((item as Module).WhoIsUsing != null) {
                        isUsingEffect = true;
                        break;
                    }
                }
            }
        }
        if(isUsingEffect) {
            if(effect == null) {
                effect = Instantiate(Resources.Load<GameObject>("FX_Passive_RestBoost_Nightstand"), modelReference);
                effect.transform.localPosition = Vector3.zero;
                effect.transform.localScale = Vector3.one;
                effect.transform.rotation = Quaternion.identity;
            }
        } else {
            if(effect != null) {
                Destroy(effect);
            }
        }
    }
}

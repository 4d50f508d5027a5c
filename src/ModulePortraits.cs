/*
 * Module whose per-frame update defers to the base Module update.
 */
using UnityEngine;

public class ModulePortraits: Module {
    protected override void Update() {
        base.Update();
        bool isUsingEffect = false;
        if(isUsingEffect) {
            Debug.Log("Portraits effect is being used");
        }
    }
}

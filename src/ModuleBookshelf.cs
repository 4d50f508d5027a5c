/*
 * Shows a boost effect on a bookshelf while something in its room is working: a heater, cleaner or
 * ModuleHorta that is processing, a mixer processing input, or a ModuleRobotics with its roomba
 * near. Each Update rescans the room after the base update. It spawns the effect under
 * storeTransform once and destroys it when nothing matches.
 */
using UnityEngine;

public class ModuleBookshelf : Module
{
    GameObject effect;

    protected override void Update()
    {
        base.Update();

        bool foundProcessModule = false;

        // A dirty shelf, or one in no room, counts as no match, which removes the effect.
        if(currentRoom != null && !IsDirty)
        {
            foreach (var module in currentRoom.constructablesInRoom)
            {
                if (module is ModuleHeater || module is ModuleCleaner || module is ModuleHorta)
                {
                    if ((module as Module).IsProcessing)
                    {
                        foundProcessModule = true;
                    }
                }
                else if (module is ModuleMixer)
                {
                    if ((module as ModuleMixer).mixerAnimation.isProcessingInput)
                    {
                        foundProcessModule = true;
                    }
                }
                else if (module is ModuleRobotics && (module as ModuleRobotics).roombaIsNear)
                {
                    foundProcessModule = true;
                }
            }
        }

        if(foundProcessModule)
        {
            if(effect == null)
            {
                effect = Instantiate(Resources.Load<GameObject>("FX_Passive_EfficiencyBoost_Shelf"), storeTransform);
                effect.transform.localPosition = Vector3.zero;
                effect.transform.localScale = Vector3.one;
                effect.transform.rotation = Quaternion.identity;
            }
        }
        else
        {
            if(effect != null)
            {
                Destroy(effect);
            }
        }
    }


}

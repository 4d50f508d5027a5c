/*
 * Colours a core's wire renderers with GameValues' light-strip colours. SetState paints both the
 * main and emission colours with the on or off colour. While the wires are off and the core's room
 * has its fog of war lifted, Update repaints them every frame with the current off colour, so
 * changes to that value show up live.
 */
using System.Collections.Generic;
using UnityEngine;

public class PowerWire : MonoBehaviour
{
    public Color emissiveOn;
    public Color emissiveOff;
    /// <summary>
    /// Read from GameValues on every access, not cached.
    /// </summary>
    public Color onColor
    {
        get
        {
            return GameValues.Instance.lightStripOnColor;
        }
    }

    public Color offColor
    {
        get
        {
            return GameValues.Instance.lightStripOffCurrentColor;
        }
    }

    public ModuleEnergyCore core;
    bool status;
    public List<Renderer> powerWires;
    void Update()
    {
        if (!status && core && core.currentRoom && core.currentRoom.fogofWar && !core.currentRoom.fogofWar.fogofWarActive)
        {
            powerWires.ForEach(obj => obj.material.SetColor("_EmissionColor", offColor));
            powerWires.ForEach(obj => obj.material.SetColor("_MainColor", offColor));
        }
    }
    
    public void SetState(bool status)
    {
        this.status = status;
        // Remembers the state so Update repaints only while off.
        Color newColor = status ? onColor : offColor;
        powerWires.ForEach(obj => obj.material.SetColor("_MainColor", newColor));
        powerWires.ForEach(obj => obj.material.SetColor("_EmissionColor", newColor));
    }
}

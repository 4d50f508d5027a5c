/*
 * While the lamp is powered, clean, placed in a room and not a hologram, its light is on and it
 * slows aliens. Each alien in the room is taunted by the lamp, slowed by a speed multiplier, and
 * given a slow effect once. The lamp drops aliens whose lastRoom has changed or that are gone,
 * resetting their speed first. A lamp-side effect exists while any alien effect does. When the
 * conditions fail, the light goes off and every effect and buff is undone.
 */
using System.Collections.Generic;
using UnityEngine;

public class ModuleLamp : Module
{
    public override int Priority()
    {
        return 0;
    }

    private GameObject effect;

    private Light light;

    /// <summary>
    /// aliensAffected holds aliens currently under the lamp; enemiesEffects maps each one to its
    /// attached slow effect.
    /// </summary>
    private List<EnemyAI> aliensAffected = new List<EnemyAI>();
    private Dictionary<EnemyAI, GameObject> enemiesEffects = new Dictionary<EnemyAI, GameObject>();

    protected override void Start()
    {
        base.Start();
        light = GetComponentInChildren<Light>();
    }

    protected override void Update()
    {
        base.Update();
        if (isPowered && !isDirty && currentRoom != null && !isHologramMode)
        {
            light.enabled = true;
            foreach (Transform alien in currentRoom.AliensInside())
            {
                EnemyAI agent = alien.GetComponent<EnemyAI>();

                // The Contains check buffs each alien once while it stays, rather than on every
                // frame.
                if (agent != null && !aliensAffected.Contains(agent))
                {
                    agent.taunted = true;
                    agent.tauntedBy = this;
                    aliensAffected.Add(agent);

                    agent.alienBuffSpeed = GameValues.Instance.LampReduceAlienSpeedMultiplier;
                    // The speed buff is set first, then the agent's speed is refreshed from
                    // alienMoveSpeed.
                    agent.Agent.speed = agent.alienMoveSpeed;

                    if (!enemiesEffects.ContainsKey(agent))
                    {
                        GameObject aux = Instantiate(Resources.Load("FX_Passive_Slow_Alien") as GameObject, agent.transform);
                        aux.transform.localPosition = Vector3.zero;
                        aux.transform.localScale = Vector3.one;
                        aux.transform.rotation = Quaternion.identity;
                        enemiesEffects.Add(agent, aux);
                    }
                }
            }

            // Aliens that left are reset here before RemoveAll drops them from the list, which
            // does no reset of its own.
            foreach (EnemyAI alien in aliensAffected)
            {
                if (alien != null && alien.lastRoom != currentRoom)
                {
                    alien.alienBuffSpeed = 0;
                    alien.Agent.speed = alien.alienMoveSpeed;
                    alien.taunted = false;
                    alien.tauntedBy = null;

                    if (enemiesEffects.ContainsKey(alien))
                    {
                        Destroy(enemiesEffects[alien]);
                        enemiesEffects.Remove(alien);
                    }

                }
                else if (alien == null && enemiesEffects.ContainsKey(alien))
                {
                    Destroy(enemiesEffects[alien]);
                    enemiesEffects.Remove(alien);
                }
            }

            aliensAffected.RemoveAll(obj => (obj == null) || (obj.lastRoom != currentRoom));

            // Unity's null check reports a destroyed object as null, so the lamp effect can be
            // created again after it has been destroyed.
            if (enemiesEffects.Count > 0 && effect == null)
            {
                effect = Instantiate(Resources.Load("FX_Passive_Slow_Lamp") as GameObject, storeTransform);
                effect.transform.localPosition = Vector3.zero;
                effect.transform.localScale = Vector3.one;
                effect.transform.rotation = Quaternion.identity;
            }

            else if (enemiesEffects.Count == 0 && effect != null)
            {
                Destroy(effect);
            }
        }
        else
        {
            light.enabled = false;
            if (effect != null)
            {
                Destroy(effect);
            }
            // Every alien effect is destroyed and every buff cleared before both collections are
            // emptied, so nothing keeps running while the lamp is off.
            foreach (var pair in enemiesEffects)
            {
                Destroy(enemiesEffects[pair.Key]);
            }
            foreach (var enemy in enemiesEffects.Keys)
            {
                enemy.taunted = false;
                enemy.tauntedBy = null;
                if (enemy != null)
                {
                    enemy.alienBuffSpeed = 0;
                    enemy.Agent.speed = enemy.alienMoveSpeed;
                }
            }
            enemiesEffects.Clear();
            aliensAffected.Clear();
        }
    }
}

/*
 * Plant module that, while not dirty, ticks once per interval and helps every player whose last
 * room is the plant's room. On each tick the owning client lowers that player's fatigue, and every
 * client attaches a regen effect to players who are still fatigued. The effect is removed once
 * their fatigue reaches zero or they leave the room. A plant-side effect is shown while any player
 * effect exists, and getting dirty removes all effects.
 */
using System.Collections.Generic;
using UnityEngine;

public class ModulePlant: Module {
    /// <summary>
    /// Ticks per second; the interval is 1 / frequency, so 1 gives one tick per second.
    /// </summary>
    float frequency = 1;
    float recoveryTimer;
    GameObject effect;
    Dictionary<PlayerCharacter, GameObject> effectsOnPlayers = new();
    public override void OnConstruct() {
        base.OnConstruct();
        // Arms the first tick one full interval after construction.
        recoveryTimer = 1 / frequency;
    }
    protected override void Update() {
        // Returning before base.Update halts the whole module, base behavior included, while the
        // game is paused.
        if(Singleton<LoopManager>.Instance.GamePaused) return;

        base.Update();
        if(!IsDirty) {
            recoveryTimer -= Time.deltaTime;
            if(recoveryTimer <= 0) {
                foreach(PlayerCharacter player in MultiplayerManager.instance.playerCharacters) {
                    if(currentRoom == player.lastRoom) {
                        if(player.photonView.IsMine) {
                            // Only the owning client applies the fatigue change, so it counts once
                            // per player. The cast truncates, so 2.7 becomes a change of -2.
                            player.playerStamina.UpdateFatigue(-(int)GameValues.Instance.plantRecoversFatiguePerSecond, false, true);
                        }
                        // Every client reads the fatigue to decide on the effect, so the visuals
                        // follow the synced value.
                        if(player.playerStamina.currentFatigue > 0) {
                            if(!effectsOnPlayers.ContainsKey(player)) {
                                GameObject instance = Instantiate(Resources.Load<GameObject>("FX_Passive_RestRegen_Player"), player.transform);
                                // The effect is placed one unit below the player's origin.
                                instance.transform.localPosition = Vector3.down;
                                instance.transform.localScale = Vector3.one;
                                instance.transform.rotation = Quaternion.identity;
                                effectsOnPlayers.Add(player, instance);
                            }
                        } else {
                            if(effectsOnPlayers.ContainsKey(player)) {
                                Destroy(effectsOnPlayers[player]);
                                effectsOnPlayers.Remove(player);
                            }
                        }
                    } else {//If not currently in a player room, should remove
                            if(effectsOnPlayers.ContainsKey(player)) {
                            Destroy(effectsOnPlayers[player]);
                            effectsOnPlayers.Remove(player);
                        }
                    }
                }
                // The timer is reset to a full interval, and any overshoot below zero is dropped
                // (-0.02 becomes 1).
                recoveryTimer = 1 / frequency;
            }
            // The plant effect is checked every frame, not only on ticks.
            if(effectsOnPlayers.Count > 0) {
                if(effect == null) {
                    effect = Instantiate(Resources.Load<GameObject>("FX_Passive_RestRegen_Plant"), storeTransform);
                    effect.transform.localPosition = Vector3.zero;
                    effect.transform.localScale = Vector3.one;
                    effect.transform.rotation = Quaternion.identity;
                }
            } else {
                if(effect != null) {
                    Destroy(effect);
                }
            }
        } else {
            if(effect != null) {
                Destroy(effect);
            }
            // The dictionary is cleared after the loop because removing entries while iterating
            // would throw.
            foreach(var effectDict in effectsOnPlayers) {
                Destroy(effectsOnPlayers[effectDict.Key]);
            }
            effectsOnPlayers.Clear();
        }
    }
}

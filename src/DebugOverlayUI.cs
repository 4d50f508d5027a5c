/*
 * Rebuilds a debug text panel every frame and polls the keyboard for cheat keys. Update clears the
 * label and appends timing, platform, player counts, seed, match time, room, alien and tension
 * figures. It then walks a fixed list of keys. Each action fires only on the frame its key goes
 * down, while its label line stays tinted for as long as the key is held. Actions reach straight
 * into MultiplayerManager, LoopManager, SpawnManager, Bucket, GrabObject and AchievementsManager,
 * and assume their instances exist. Tension moves continuously while its combination is held and
 * is clamped to 0–1 every frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DebugOverlayUI : MonoBehaviour
{
    public Text labelText;
    /// <summary>
    /// Smoothed frame time. It starts at 0, so early readings overshoot: at a steady 60 fps the
    /// first call reports about 600 fps and then settles.
    /// </summary>
    private float deltaTime = 0.0f;

    private void Update()
    {
        // Cleared first so the whole text is rebuilt from current values each frame.
        labelText.text = string.Empty;
        labelText.text += $"FPS: {FpsCounter()}\n";
        // Shows True only when vSyncCount is exactly 1; a setting of 2 shows False.
        labelText.text += $"VSync: {QualitySettings.vSyncCount == 1}\n";
        labelText.text += $"TargetFrame: {Application.targetFrameRate}\n";
        labelText.text += $"Platform: {Application.platform}\n";

        labelText.text += $"Local Players: {MultiplayerManager.instance.localPlayersCount}\n";
        // Online players are derived as the total count minus the local count.
        labelText.text += $"Online Players: {MultiplayerManager.instance.playerCount - MultiplayerManager.instance.localPlayersCount}\n";

        labelText.text += "----------------\n";
        labelText.text += $"Level Seed: {Spaceship.Instance.generator.seed}\n";
        labelText.text += $"Match Time: {TimeSpan.FromSeconds(Singleton<LoopManager>.Instance.matchTime).ToString(@"hh\:mm\:ss")}\n";

        labelText.text += $"Room Count: {Singleton<RoomManager>.Instance.RoomCount}\n";
        labelText.text += $"Room On Count: {Singleton<RoomManager>.Instance.RoomOnCount}\n";
        labelText.text += $"Alien Count: {Singleton<SpawnManager>.Instance.Enemies.Count}\n";
        // Multiplying and then dividing by 100 leaves the value unchanged; it prints with two
        // decimals, so 0.4567 shows as 0.46.
        labelText.text += $"Tension Level: {Singleton<LoopManager>.Instance.tensionLevel * 100f / 100f:0.00}\n";
        labelText.text += "----------------\n";
        labelText.text += $"To hide this debug UI press: \"0\"\n";

        // Toggle TargetFrameRate 60 or FPS Unlimited
        if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.N))
        {
            // GetKeyDown fires once per press, so holding Shift+N does not flip the setting every
            // frame.
            if (Input.GetKeyDown(KeyCode.N))
            {
                // Only -1 counts as unlimited; any other target, such as 30, is switched to -1
                // rather than to 60.
                if (Application.targetFrameRate == -1)
                {
                    Application.targetFrameRate = 60;
                }
                else
                {
                    Application.targetFrameRate = -1;
                }
            }
            labelText.text += $"<color=#FFAA88>Toggle Target Frame Rate: SHIFT+N\n</color>";
        }
        else
        {
            labelText.text += $"Toggle Target Frame Rate: SHIFT+N\n";
        }

        // Toggle VSync
        if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.M))
        {
            if (Input.GetKeyDown(KeyCode.M))
            {
                // Any nonzero count, including 2, is switched off to 0.
                if (QualitySettings.vSyncCount == 0)
                {
                    QualitySettings.vSyncCount = 1;
                }
                else
                {
                    QualitySettings.vSyncCount = 0;
                }
            }
            labelText.text += $"<color=#FFAA88>Toggle Vsync: SHIFT+M\n</color>";
        }
        else
        {
            labelText.text += $"Toggle Vsync: SHIFT+M\n";
        }


        // Clean all Players
        if (Input.GetKey(KeyCode.Alpha1))
        {
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                foreach (var player in MultiplayerManager.instance.playerCharacters)
                {
                    player.playerStamina.UpdateDirt(0, true);
                }
            }
            labelText.text += $"<color=#FFAA88>Clean Player Characters: [1]\n</color>";
        }
        else
        {
            labelText.text += $"Clean Player Characters: [1]\n";
        }

        // Reset Hunger
        if (Input.GetKey(KeyCode.Alpha2))
        {
            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                foreach (var player in MultiplayerManager.instance.playerCharacters)
                {
                    player.playerStamina.UpdateHunger(0, true);
                }
            }
            labelText.text += $"<color=#FFAA88>Reset Hunger: [2]\n</color>";
        }
        else
        {
            labelText.text += $"Reset Hunger: [2]\n";
        }

        // Increase Hunger
        if (Input.GetKey(KeyCode.Alpha3))
        {
            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                foreach (var player in MultiplayerManager.instance.playerCharacters)
                {
                    player.playerStamina.UpdateHunger(50, false);
                }
            }
            labelText.text += $"<color=#FFAA88>Increase Hunger: [3]\n</color>";
        }
        else
        {
            labelText.text += $"Increase Hunger: [3]\n";
        }

        // Reset Fatigue
        if (Input.GetKey(KeyCode.Alpha4))
        {
            if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                foreach (var player in MultiplayerManager.instance.playerCharacters)
                {
                    player.playerStamina.UpdateFatigue(0, true);
                }
            }
            labelText.text += $"<color=#FFAA88>Reset Fatigue: [4]\n</color>";
        }
        else
        {
            labelText.text += $"Reset Fatigue: [4]\n";
        }

        // Increase Fatigue
        if (Input.GetKey(KeyCode.Alpha5))
        {
            if (Input.GetKeyDown(KeyCode.Alpha5))
            {
                foreach (var player in MultiplayerManager.instance.playerCharacters)
                {
                    player.playerStamina.UpdateFatigue(50, false);
                }
            }
            labelText.text += $"<color=#FFAA88>Increase Fatigue: [5]\n</color>";
        }
        else
        {
            labelText.text += $"Increase Fatigue: [5]\n";
        }

        // Increase Faction Currency
        if (Input.GetKey(KeyCode.Alpha6))
        {
            if (Input.GetKeyDown(KeyCode.Alpha6))
            {
                // A rise in credits shows no floating label in CurrencyUI, which only reacts to
                // drops.
                Singleton<LoopManager>.Instance.Credits += 100;
            }
            labelText.text += $"<color=#FFAA88>Give Money: [6]\n</color>";
        }
        else
        {
            labelText.text += $"Give Money: [6]\n";
        }

        // Decrease Faction Currency
        if (Input.GetKey(KeyCode.Alpha7))
        {
            if (Input.GetKeyDown(KeyCode.Alpha7))
            {
                // CurrencyUI sees this drop on its next Update and shows a floating -10.
                Singleton<LoopManager>.Instance.Credits -= 10;
            }
            labelText.text += $"<color=#FFAA88>Remove Money: [7]\n</color>";
        }
        else
        {
            labelText.text += $"Remove Money: [7]\n";
        }

        // Fill Water Bucket
        if (Input.GetKey(KeyCode.Alpha8))
        {
            if (Input.GetKeyDown(KeyCode.Alpha8))
            {
                Bucket.buckets.ForEach(obj => obj.FillBucket(true, obj.IsFull));
            }
            labelText.text += $"<color=#FFAA88>Fill Bucket of Water: [8]\n</color>";
        }
        else
        {
            labelText.text += $"Fill Bucket of Water: [8]\n";
        }

        // Spawn Alien Egg in the room of the player
        if (Input.GetKey(KeyCode.Alpha9))
        {
            if (Input.GetKeyDown(KeyCode.Alpha9))
            {
                MultiplayerManager.instance.playerCharacters.ForEach(obj => {
                    // Players with no current room are skipped. The spawn coroutines run on this
                    // component, so disabling or destroying the overlay ends them.
                    if (obj.GetCurrentRoom() != null)
                    {
                        StartCoroutine(Singleton<SpawnManager>.Instance.SpawnEgg(obj.GetCurrentRoom(), true));
                    }
                });
            }
            labelText.text += $"<color=#FFAA88>Spawn Egg in Room: [9]\n</color>";
        }
        else
        {
            labelText.text += $"Spawn Egg in Room: [9]\n";
        }

        // Make the first non-flying cockroach fly
        if (Input.GetKey(KeyCode.F1))
        {
            // Requires every entry in Enemies to be a Cockroach and at least one to be grounded;
            // the first grounded one in list order evolves.
            if (Input.GetKeyDown(KeyCode.F1))
            {
                (Singleton<SpawnManager>.Instance.Enemies.Find(e => (e as Cockroach).flying == false) as Cockroach).Evolve();
            }
            labelText.text += $"<color=#FFAA88>Make one enemy fly: [F1]\n</color>";
        }
        else
        {
            labelText.text += $"Make one enemy fly: [F1]\n";
        }

        // Hide interaction balloons
        if (Input.GetKey(KeyCode.F2))
        {
            if (Input.GetKeyDown(KeyCode.F2))
            {
                // The two flags are flipped separately, and player identification follows
                // PlayerStats.HideBalloons.
                ModuleTooltipBalloon.HideAll = !ModuleTooltipBalloon.HideAll;
                PlayerStats.HideBalloons = !PlayerStats.HideBalloons;
                foreach (var player in MultiplayerManager.instance.playerCharacters)
                {
                    player.SetIndentificationActive(!PlayerStats.HideBalloons);
                }
            }
            labelText.text += $"<color=#FFAA88>Toggle hide balloons: [F2]\n</color>";
        }
        else
        {
            labelText.text += $"Toggle hide balloons: [F2]\n";
        }

        // Instant win
        if (Input.GetKey(KeyCode.F4))
        {
            if (Input.GetKeyDown(KeyCode.F4))
            {
                // Sent to all clients, so every client runs GameWon.
                Singleton<LoopManager>.Instance.photonView.RPC("GameWon", Photon.Pun.RpcTarget.All);
            }
            labelText.text += $"<color=#FFAA88>Insta win: [F4]\n</color>";
        }
        else
        {
            labelText.text += $"Insta win: [F4]\n";
        }

        // Switch GrabObject mode for precise testing
        if (Input.GetKey(KeyCode.F5))
        {
            if (Input.GetKeyDown(KeyCode.F5))
            {
                // Steps to the next enum value. Stepping past Remote wraps to None.
                GrabObject.grabMode = GrabObject.grabMode + 1;
                if (GrabObject.grabMode > GrabObject.GrabMode.Remote)
                {
                    GrabObject.grabMode = GrabObject.GrabMode.None;
                }
            }
            labelText.text += $"<color=#FFAA88>GrabMode {GrabObject.grabMode}: [F5]\n</color>";
        }
        else
        {
            labelText.text += $"GrabMode {GrabObject.grabMode}: [F5]\n";
        }

        // Toggle dirty state of all buckets
        if (Input.GetKey(KeyCode.F8))
        {
            if (Input.GetKeyDown(KeyCode.F8))
            {
                // Each bucket is inverted on its own, so a mix of dirty and clean buckets stays
                // mixed.
                Bucket.buckets.ForEach(b => { b.dirty = !b.dirty; });
            }
            labelText.text += $"<color=#FFAA88>Toggle bucket dirty: [F8]\n</color>";
        }
        else
        {
            labelText.text += $"Toggle bucket dirty: [F8]\n";
        }

        // Advance egg stage (Enclosing)
        if (Input.GetKey(KeyCode.F9))
        {
            if (Input.GetKeyDown(KeyCode.F9))
            {
                // FindObjectsOfType scans the scene and by default returns only active eggs.
                var eggs = FindObjectsOfType<Egg>();
                foreach (Egg e in eggs)
                {
                    e.spawnTimer = 0.1f; // Force instant transition
                }
            }
            labelText.text += $"<color=#FFAA88>Advance eggs stage: [F9]\n</color>";
        }
        else
        {
            labelText.text += $"Advance eggs stage: [F9]\n";
        }

        // Unlock all Achievements [-]
        if (Input.GetKey(KeyCode.Minus))
        {
            if (Input.GetKeyDown(KeyCode.Minus))
            {
                Singleton<AchievementsManager>.Instance.UnlocksAllAchievement();
            }
            labelText.text += $"<color=#FFAA88>Unlocks all Achievements: [-]\n</color>";
        }
        else
        {
            labelText.text += $"Unlocks all Achievements: [-]\n";
        }

        // Reset all Achievements [=]
        if (Input.GetKey(KeyCode.Equals))
        {
            if (Input.GetKeyDown(KeyCode.Equals))
            {
                Singleton<AchievementsManager>.Instance.ResetAllAchievement();
            }
            labelText.text += $"<color=#FFAA88>Reset all Achievements to locked: [=]\n</color>";
        }
        else
        {
            labelText.text += $"Reset all Achievements to locked: [=]\n";
        }

        // Tension Level manipulation
        if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.T) && Input.GetKey(KeyCode.Comma))
        {
            // The step is per frame, so the rate depends on frame rate: about 0.12 per second at
            // 60 fps, or roughly 8 seconds across the full range. Comma wins if both keys are
            // held.
            Singleton<LoopManager>.Instance.tensionLevel -= 0.002f;
        }
        else if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.T) && Input.GetKey(KeyCode.Period))
        {
            Singleton<LoopManager>.Instance.tensionLevel += 0.002f;
        }
        // Runs every frame whether or not a key is held, so values set elsewhere outside 0–1 are
        // also pulled back.
        Singleton<LoopManager>.Instance.tensionLevel = Mathf.Clamp(Singleton<LoopManager>.Instance.tensionLevel, 0f, 1f);
    }

    private string FpsCounter()
    {
        // An exponential moving average that moves 10% toward the latest frame. Unscaled time
        // keeps it independent of Time.timeScale.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        // A smoothed time of 0.02 s formats as "20.0 ms (50 fps)"; fps is rounded to a whole
        // number.
        return string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
    }
}

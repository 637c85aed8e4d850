/*
 * Runs host lines such as shoot, punch and wait on a fresh save, then checks NPC health, deaths
 * and knock-outs, the pursuit level and the explosion lines printed, with the mode on and off.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Host;
using Il2CppInterop.Runtime;
using Il2CppScheduleOne.Combat;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace MadmanMod.Tests;

public class CombatTests : HostTest
{
    static NPCHealth Npc(int n) => Game.Npcs[n - 1];
    static EPursuitLevel Pursuit => Player.Local.CrimeData.CurrentPursuitLevel;
    static int Explosions(string output) => Regex.Matches(output, @"\[Game\] explosion").Count;

    [Fact]
    public void ShotKillsAndTheBodyExplodesAfterTheFollow()
    {
        // The shoot line and 7 wait frames make 8 frames (0.16 s) with no blast yet; the next 5
        // frames bring one, so it lands 0.16 to 0.26 s after the shot, half a unit above NPC 1.
        Assert.Equal(0, Explosions(Run("madman on", "shoot 1", "wait 0.14")));
        Assert.True(Npc(1).IsDead);
        Assert.Equal(EPursuitLevel.Lethal, Pursuit);

        Assert.Contains("[Game] explosion at (0.00, 0.50, 8.00)", Run("wait 0.1"));
        // The blast hits NPC 2 through the game's damage (ExplosionData built: 200 at 0, none at 6),
        // not as a new hit that the gun rule would turn into a kill.
        Assert.False(Npc(2).IsDead);
        // NPC 2 is sqrt(3² + 0.5²) ≈ 3.04 from the origin, so near = 1 − 3.04/6 ≈ 0.493 and damage
        // = 200 × 0.493² ≈ 48.6, which leaves 51.4.
        Assert.Equal(51.4f, Npc(2).Health, 0.1f);
    }

    [Fact]
    public void ModeOffHitsDoTheGameDamageOnly()
    {
        var output = Run("shoot 2", "punch 3", "wait 1");
        // With the mode off, each hit lands as dealt: 100 − 25 = 75 and 100 − 20 = 80.
        Assert.Equal(100f - Game.ShotDamage, Npc(2).Health);
        Assert.Equal(100f - Game.PunchDamage, Npc(3).Health);
        Assert.False(Npc(3).IsKnockedOut);
        Assert.Equal(0, Explosions(output));
        Assert.Equal(EPursuitLevel.None, Pursuit);
    }

    [Fact]
    public void FirstPunchKnocksOutAndTheSecondKills()
    {
        var output = Run("madman on", "punch 3", "wait 1");
        Assert.True(Npc(3).IsKnockedOut);
        // The punch's lowered value is never written, and TakeDamage skips a knocked-out body, so
        // health stays 100.
        Assert.Equal(100f, Npc(3).Health);
        Assert.Equal(EPursuitLevel.None, Pursuit);

        output += Run("punch 3", "wait 1");
        Assert.True(Npc(3).IsDead);
        Assert.Equal(EPursuitLevel.Lethal, Pursuit);
        Assert.Equal(2, Explosions(output));
    }

    [Fact]
    public void MeleeCountsRepeatsOnceLetsHealsPassAndForgetsOldHits()
    {
        // The two punches land one frame apart and count as one hit, so NPC 3 is only knocked out.
        Run("madman on", "punch 3", "punch 3", "wait 1");
        Assert.False(Npc(3).IsDead);

        Run("wait 4", "punch 3");
        Assert.False(Npc(3).IsDead);

        // A rise to 120 made outside any host line passes unchanged, and so does the drop to 50
        // with asServer false, which knocks no one out.
        Npc(2).sync_set_value_currentHealth(120f, true);
        Assert.Equal(120f, Npc(2).Health);
        Npc(2).sync_set_value_currentHealth(50f, false);
        Assert.Equal(50f, Npc(2).Health);
        Assert.False(Npc(2).IsKnockedOut);
    }

    [Fact]
    public void ExplosionsKeepTheirCooldowns()
    {
        // Two kills a frame apart: one explosion (0.25 s between any two).
        Assert.Equal(1, Explosions(Run("madman on", "shoot 1", "shoot 2", "wait 1")));
        // Two hits on one NPC 0.3 s apart: one blast (0.75 s on the same NPC). With the mod's own
        // blast, as the guard after the game's blast outlasts that gap.
        Object.Destroy(Object.FindObjectOfType<CombatManager>());
        // The punches land 16 frames (0.32 s) apart, inside the 0.75 s for one NPC, so the single
        // warning line stands for the single blast.
        var output = Run("punch 3", "wait 0.3", "punch 3", "wait 1");
        Assert.True(Npc(3).IsDead);
        Assert.Single(Regex.Matches(output, "CombatManager not found"));
    }

    [Fact]
    public void WithNoCombatManagerTheModsOwnBlastGoesOff()
    {
        Object.Destroy(Object.FindObjectOfType<CombatManager>());
        // The player stands 2 units from NPC 1, nearer than NPC 2 at 3, so its still Rigidbody
        // shows it is left out of the push rather than out of reach.
        Player.Local.transform.position = new Vector3(0f, 0f, 6f);
        var output = Run("madman on", "punch 1", "wait 0.3");

        Assert.Contains("[Madman] CombatManager not found", output);
        Assert.True(Npc(1).IsKnockedOut && !Npc(1).IsDead);
        Assert.True(Npc(2).IsDead);
        Assert.False(Npc(3).IsDead);
        Assert.NotEqual(0f, Npc(2).gameObject.GetComponent<Rigidbody>().velocity.magnitude);
        Assert.Equal(0f, Player.Local.gameObject.GetComponent<Rigidbody>().velocity.magnitude);
        Assert.True(Sphere().transform.localScale.x > 0.5f);

        Run("wait 0.3");
        Assert.Null(Sphere());
    }

    /// <summary>
    /// NPCs carry only SkinnedMeshRenderers, so the first plain Renderer is taken to be the blast's
    /// sphere; once it is destroyed the lookup gives null.
    /// </summary>
    static Renderer Sphere() => Resources.FindObjectsOfTypeAll(Il2CppType.From(typeof(Renderer)))
        .Cast<Renderer>().FirstOrDefault(r => r is not SkinnedMeshRenderer);
}

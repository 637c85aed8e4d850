/*
 * Checks the madman toggle by command and by F8, the scan command, the blocking of Explosive and
 * its fuse while on, the effects kept on the player, and the reset after leaving a save.
 */
using Host;
using Il2CppScheduleOne.PlayerScripts;
using Xunit;

namespace MadmanMod.Tests;

public class ModeTests : HostTest
{
    /// <summary>
    /// Assert.Equal compares these in order with Player.Effects, so the mode must apply them in
    /// this order.
    /// </summary>
    static readonly string[] Four = { "Sneaky", "Energizing", "AntiGravity", "Athletic" };

    [Fact]
    public void MadmanCommandTogglesAndSetsTheMode()
    {
        var on = Run("madman");
        Assert.Contains("[Madman] ON", on);
        foreach (var e in Four) Assert.Contains($"[Madman] {e} apply: ok", on);
        Assert.Equal(Four, Player.Local.Effects);

        Assert.Contains("[Madman] OFF", Run("madman off"));
        Assert.Empty(Player.Local.Effects);
        Run("madman on");
        // With the mode on, an unrecognised argument ends in OFF.
        Assert.Contains("[Madman] OFF", Run("madman banana"));
        Assert.False(MadmanState.Enabled);
    }

    [Fact]
    public void TurningOnWithNoSaveWarnsAndStaysOff()
    {
        Assert.Contains("[Madman] load a save first", Run("leave", "madman on"));
        Assert.False(MadmanState.Enabled);
    }

    [Fact]
    public void ThreeQuickF8TapsToggleOnce()
    {
        // Each key line is one 0.02 s frame; the third tap toggles, and the fourth starts a new
        // count, so it prints nothing.
        Run("key F8", "key F8");
        Assert.False(MadmanState.Enabled);
        Assert.Contains("[Madman] ON", Run("key F8"));
        Assert.DoesNotContain("[Madman]", Run("key F8"));
        Assert.True(MadmanState.Enabled);
    }

    [Fact]
    public void ASlowF8TapStartsTheCountAgain()
    {
        // The 2 s gap (100 frames) restarts the count, so the last two taps reach only two.
        Run("key F8", "wait 2", "key F8", "key F8");
        Assert.False(MadmanState.Enabled);
    }

    [Fact]
    public void ScanListsTheMatchingGameTypesAndMembers()
    {
        var explosions = Run("madmanscan");
        Assert.Contains("[Scan] Il2CppScheduleOne.Effects.Explosive  (type match)", explosions);
        Assert.Contains("[Scan]     CreateExplosion(Vector3, ExplosionData)", explosions);
        Assert.Matches(@"\[Scan\] done, \d+ members\s*$", explosions);

        // HEALTH finds NPCHealth's TakeDamage, so the match ignores case; parameters print with
        // their CLR type names, such as Single for float.
        var health = Run("madmanscan HEALTH");
        Assert.Contains("[Scan]     TakeDamage(Single)", health);
        Assert.DoesNotContain("Explosive", health);
    }

    [Fact]
    public void FuseIsBlockedWhileOn()
    {
        var output = Run("madman on", "explosive 1", "explosive player", "wait 4");
        Assert.Contains("[Madman] blocked Explosive.ApplyToNPC", output);
        Assert.Contains("[Madman] blocked Explosive.ApplyToPlayer", output);
        Assert.DoesNotContain("[Game] explosion", output);

        // The Explosive applied while off arms NPC 2's 3 s fuse; turning the mode on before the
        // fuse burns down blocks Trigger.
        output = Run("madman off", "explosive 2", "madman on", "wait 4");
        Assert.Contains("[Madman] blocked CountdownExplosion.Trigger", output);
        Assert.False(Game.Npcs[1].IsDead);
    }

    [Fact]
    public void FuseRunsWhileOff()
    {
        // The blast starts at NPC 2's own position, so near = 1 and the full 100 damage kills it.
        Assert.Contains("[Game] explosion", Run("explosive 2", "wait 4"));
        Assert.True(Game.Npcs[1].IsDead);
    }

    [Fact]
    public void EffectsAreAppliedAgainEachSecondWhileOn()
    {
        Run("madman on");
        Player.Local.Effects.Remove("Sneaky");
        Run("wait 1.1");
        Assert.Contains("Sneaky", Player.Local.Effects);

        Run("madman off", "wait 2");
        Assert.Empty(Player.Local.Effects);
    }

    [Fact]
    public void LeavingTheSaveResetsAfterTwoSeconds()
    {
        // There is no reset 1.5 s after leaving, but there is one by 2.5 s.
        Assert.DoesNotContain("[Madman] reset", Run("madman on", "leave", "wait 1.5"));
        Assert.True(MadmanState.Enabled);
        Assert.Contains("[Madman] reset", Run("wait 1"));
        Assert.False(MadmanState.Enabled);

        Assert.Contains("[Madman] ON", Run("load", "madman on"));
    }
}

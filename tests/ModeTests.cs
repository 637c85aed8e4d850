using Host;
using Il2CppScheduleOne.PlayerScripts;
using Xunit;

namespace MadmanMod.Tests;

public class ModeTests : HostTest
{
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
        Assert.Contains("[Madman] OFF", Run("madman banana"));
        Assert.False(MadmanState.Enabled);
    }

    [Fact]
    public void TurningOnWithNoSaveWarnsAndStaysOff()
    {
        Assert.Contains("[Madman] load a save first", Run("leave", "madman on"));
        Assert.False(MadmanState.Enabled);
    }
}

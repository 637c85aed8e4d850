using System;
using System.IO;
using Host;
using MadmanMod;
using Xunit;

// The mod's state and patches are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MadmanMod.Tests;

// Each test starts on a freshly loaded save, the mode off, through the host's loader and scene.
public abstract class HostTest
{
    protected HostTest()
    {
        Game.Start();
        Game.Load();
        if (MadmanState.Enabled) Run("madman off");
    }

    // Runs host lines and returns what they printed.
    protected static string Run(params string[] lines)
    {
        var old = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { foreach (var line in lines) Game.Run(line); }
        finally { Console.SetOut(old); }
        return output.ToString();
    }
}

/*
 * Registers a madman console command that toggles madman mode, or sets it from its first argument.
 */
using System.Collections.Generic;
using S1API.Console;
using MelonLoader;

namespace MadmanMod;

// Console command: madman [on|off].
public class MadmanCommand : BaseConsoleCommand
{
    public override string CommandWord => "madman";
    public override string CommandDescription => "Toggle madman mode. Optional: madman on / madman off";
    public override string ExampleUsage => "madman";

    public override void ExecuteCommand(List<string> args)
    {
        if (args != null && args.Count > 0)
        {
            var a = args[0].ToLowerInvariant();
            // Any first argument other than on, 1 or true (case-insensitive) turns the mode off,
            // and extra arguments are ignored.
            MadmanState.Set(a == "on" || a == "1" || a == "true");
        }
        else
        {
            MadmanState.Toggle();
        }
    }
}

/*
 * Console command that searches the loaded game assembly by reflection and logs types and members
 * whose names contain given words. The arguments are stored in a shared static word list that
 * Matches reads, so ExecuteCommand has to set that list before any matching happens. The scan only
 * looks at types whose namespace begins with Il2CppScheduleOne. It drops interop pointer members
 * and property accessors. For a type whose name matches, it logs the first 30 members; otherwise
 * it logs only the members that match. The scan stops after 150 logged members in total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MelonLoader;
using S1API.Console;

namespace MadmanMod;

/// <summary>
/// Console: "madmanscan ammo" - lists game types and members matching words.
/// Read-only. No argument searches for explosion-related words.
/// </summary>
public class MadmanScanCommand : BaseConsoleCommand
{
    public override string CommandWord => "madmanscan";
    public override string CommandDescription => "Logs game types/members matching words (read-only). e.g. madmanscan ammo";
    public override string ExampleUsage => "madmanscan ammo reload";

    public override void ExecuteCommand(List<string> args)
    {
        // A null or empty argument list falls back to three word stems, so a bare "madmanscan"
        // lists explosion-related names.
        words = args != null && args.Count > 0
            ? args.Select(a => a.ToLowerInvariant()).ToArray()
            : new[] { "explo", "blast", "detonat" };

        var asm = AppDomain.CurrentDomain.GetAssemblies()
            .FirstOrDefault(a => a.GetName().Name == "Assembly-CSharp");
        if (asm == null)
        {
            MelonLogger.Warning("[Scan] Assembly-CSharp not found");
            return;
        }

        Type[] types;
        // When some types fail to load, the exception still carries the loaded ones, with nulls
        // for the failures. Those nulls are dropped so the loop can continue.
        try { types = asm.GetTypes(); }
        catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }

        int count = 0;
        foreach (var t in types)
        {
            // A type with no namespace is treated as "" and skipped.
            if (!(t.Namespace ?? "").StartsWith("Il2CppScheduleOne")) continue;

            MemberInfo[] members;
            try { members = t.GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly); }
            catch { continue; }

            var meaningful = members.Where(m =>
                !m.Name.StartsWith("NativeFieldInfoPtr") && !m.Name.StartsWith("NativeMethodInfoPtr") &&
                !m.Name.StartsWith("get_") && !m.Name.StartsWith("set_") &&
                (m is MethodInfo || m is PropertyInfo || m is FieldInfo)).ToList();

            bool typeHit = Matches(t.Name);
            // For example, with no arguments, a type named "ExplosionManager" matches "explo", so
            // up to 30 of its members are logged whatever their names. In a type that does not
            // match, only members such as "Detonate" are logged.
            var hits = typeHit ? meaningful.Take(30).ToList() : meaningful.Where(m => Matches(m.Name)).ToList();
            if (hits.Count == 0) continue;

            MelonLogger.Msg($"[Scan] {t.Namespace}.{t.Name}{(typeHit ? "  (type match)" : "")}");
            foreach (var m in hits)
            {
                // Methods show their parameter type names in parentheses, while properties and
                // fields show ": TypeName".
                string sig = m is MethodInfo mi
                    ? "(" + string.Join(", ", mi.GetParameters().Select(p => p.ParameterType.Name)) + ")"
                    : m is PropertyInfo pi ? " : " + pi.PropertyType.Name
                    : " : " + ((FieldInfo)m).FieldType.Name;
                MelonLogger.Msg($"[Scan]     {m.Name}{sig}");
                // The count runs across all types, so reaching 150 ends the whole scan mid-type
                // and the "done" line is not printed.
                if (++count >= 150) { MelonLogger.Msg("[Scan] stopped at 150 results"); return; }
            }
        }
        MelonLogger.Msg($"[Scan] done, {count} members");
    }

    /// <summary>
    /// This is a case-insensitive substring test against the current words. For example, "reload"
    /// matches "ReloadWeapon".
    /// </summary>
    private static bool Matches(string s) => words.Any(w => s.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0);
    private static string[] words = Array.Empty<string>();
}

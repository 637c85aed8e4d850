/*
 * Raises the local player's pursuit level to the enum value named "Lethal". It reads CrimeData
 * from the player and calls its SetPursuitLevel method by reflection, then calls
 * RecordLastKnownPosition with true. A call within a second of the previous attempt returns at
 * once. Each failure is logged and ends the call.
 */
using System;
using System.Linq;
using MelonLoader;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;

namespace MadmanMod;

/// <summary>
/// Sets the local player's pursuit level through CrimeData.SetPursuitLevel,
/// at most once per second.
/// </summary>
internal static class WantedLevel
{
    private const string LevelName = "Lethal";
    private static float last;

    public static void Raise()
    {
        // The timestamp is updated before any other check, so a failed attempt also blocks retries
        // for a second.
        if (Time.time - last < 1f) return;   // at most once a second
        last = Time.time;

        try
        {
            var crime = Player.Local == null ? null : Reflect.Get(Player.Local, "CrimeData");
            if (crime == null) { MelonLogger.Warning("[Madman] no CrimeData on the player"); return; }

            var set = crime.GetType().GetMethods(System.Reflection.BindingFlags.Instance
                                               | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                           .FirstOrDefault(m => m.Name == "SetPursuitLevel");
            if (set == null) { MelonLogger.Warning("[Madman] SetPursuitLevel not found on CrimeData"); return; }

            var ps = set.GetParameters();
            // The first parameter must be an enum, because the level is parsed from its name.
            if (ps.Length == 0 || !ps[0].ParameterType.IsEnum)
            { MelonLogger.Warning("[Madman] unexpected SetPursuitLevel signature"); return; }

            object level;
            // Enum.Parse throws for a name the enum lacks, so the catch logs the available names
            // instead.
            try { level = Enum.Parse(ps[0].ParameterType, LevelName); }
            catch
            {
                MelonLogger.Warning("[Madman] no level 'Lethal'. Options: "
                    + string.Join(", ", Enum.GetNames(ps[0].ParameterType)));
                return;
            }

            // Parameters after the first get defaults: a zero-like value for value types and null
            // otherwise.
            var args = ps.Select((p, i) => i == 0 ? level
                                    : (p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null))
                         .ToArray();
            set.Invoke(crime, args);

            Reflect.Invoke(crime, "RecordLastKnownPosition", true);
        }
        catch (Exception e) { MelonLogger.Warning($"[Madman] wanted level failed: {e.Message}"); }
    }
}

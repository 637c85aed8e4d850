/*
 * Collects the game's explosive-effect methods by reflection in Prepare, hands them to Harmony
 * through TargetMethods, and runs one shared prefix on all of them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Il2CppScheduleOne.Effects;
using Il2CppScheduleOne.FX;
using MelonLoader;

namespace MadmanMod;

// While madman mode is on, the game's own explosive effects on NPCs and the
// player (Explosive.ApplyToNPC / ApplyToPlayer) and CountdownExplosion.Trigger
// are blocked.
[HarmonyPatch]
static class MadmanFusePatch
{
    static readonly List<MethodBase> targets = new();

    static bool Prepare()
    {
        Add(typeof(Explosive), "ApplyToNPC");
        Add(typeof(Explosive), "ApplyToPlayer");
        Add(typeof(CountdownExplosion), "Trigger");
        // Returning false when no method was found makes Harmony skip this patch class entirely.
        return targets.Count > 0;
    }

    static void Add(Type t, string name)
    {
        var m = Reflect.Find(t, name);
        // Missing methods are only warned about, so the remaining ones are still patched.
        if (m != null) targets.Add(m);
        else MelonLogger.Warning($"[Madman] {t.Name}.{name} not found, fuse block incomplete");
    }

    static IEnumerable<MethodBase> TargetMethods() => targets;

    static bool Prefix(MethodBase __originalMethod)
    {
        if (!MadmanState.Enabled) return true;
        MelonLogger.Msg($"[Madman] blocked {__originalMethod.DeclaringType.Name}.{__originalMethod.Name}");
        // Returning false skips the original game method.
        return false;
    }
}

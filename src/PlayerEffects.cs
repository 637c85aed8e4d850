/*
 * Applies or clears four game effect types on the local player by calling their ApplyToPlayer and
 * ClearFromPlayer methods through Reflect.Invoke. Instances are created lazily per type and
 * cached. Apply sets the active flag that Tick uses to clear and re-apply every effect at most
 * once per second. Reset stops that refresh and empties the cache, so the next use builds fresh
 * instances.
 */
using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime;
using Il2CppScheduleOne.Effects;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using UnityEngine;

namespace MadmanMod;

/// <summary>
/// Four player effects, reused from the game's own effect classes.
///
/// Apply(): ApplyToPlayer on the local player.
/// Cleared: ClearFromPlayer on the local player.
/// </summary>
internal static class PlayerEffects
{
    private static readonly Type[] Wanted =
    {
        typeof(Sneaky),
        typeof(Energizing),
        typeof(AntiGravity),
        typeof(Athletic),
    };

    private static readonly Dictionary<Type, object> cache = new();
    private const float RefreshSeconds = 1f;
    private static bool active;
    private static float next;

    public static void Apply(bool on)
    {
        active = on;
        // Zeroing next makes the first Tick after this call refresh immediately.
        next = 0f;
        var player = Player.Local;
        // When turning on, active is already set, so Tick applies the effects once a player exists
        // even though this call returns early.
        if (player == null) { MelonLogger.Warning("[Madman] no local player yet, effects will apply once one exists"); return; }

        foreach (var t in Wanted)
        {
            var inst = Get(t);
            if (inst == null) { MelonLogger.Warning("[Madman] could not get " + t.Name); continue; }
            // A false result means no method with that name and one parameter was found, or the
            // call threw.
            bool ok = on ? Reflect.Invoke(inst, "ApplyToPlayer", player) : Reflect.Invoke(inst, "ClearFromPlayer", player);
            MelonLogger.Msg($"[Madman] {t.Name} {(on ? "apply" : "clear")}: {(ok ? "ok" : "method not found")}");
        }
    }

    /// <summary>
    /// While active, clears and re-applies each effect once per refresh interval.
    /// </summary>
    public static void Tick()
    {
        if (!active || Time.time < next) return;
        // next is advanced before the player check, so a missing player still waits a full
        // interval before the next try.
        next = Time.time + RefreshSeconds;

        var player = Player.Local;
        if (player == null) return;
        foreach (var t in Wanted)
        {
            var inst = Get(t);
            if (inst == null) continue;
            // Each refresh clears an effect and then applies it again, in that order, one effect
            // at a time.
            Reflect.Invoke(inst, "ClearFromPlayer", player);
            Reflect.Invoke(inst, "ApplyToPlayer", player);
        }
    }

    public static void Reset()
    {
        // Stops the refresh and drops the cached instances.
        active = false;
        next = 0f;
        // With the cache empty, the next Get builds new instances through Create.
        cache.Clear();
    }

    private static object Get(Type t)
    {
        // Null is never stored, so a type whose creation failed is retried on every call.
        if (cache.TryGetValue(t, out var v) && v != null) return v;
        v = Create(t);
        if (v != null) cache[t] = v;
        return v;
    }

    private static object Create(Type t)
    {
        // Prefer an instance that is already loaded.
        try
        {
            // Finds an already loaded Unity object of the matching IL2CPP type and wraps its
            // native pointer using the managed type's pointer constructor.
            var live = Resources.FindObjectsOfTypeAll(Il2CppType.From(t));
            if (live != null && live.Length > 0)
                return Activator.CreateInstance(t, live[0].Pointer);
        }
        catch { }

        // Falls back to the parameterless constructor. Any exception from the first attempt is
        // ignored.
        try { return Activator.CreateInstance(t); }
        catch (Exception e) { MelonLogger.Warning($"[Madman] {t.Name} instance failed: {e.Message}"); return null; }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Il2CppScheduleOne.NPCs;
using MelonLoader;
using UnityEngine;

namespace MadmanMod;

// Madman mode combat: every hit on an NPC sets off an explosion at the
// victim's (ragdoll) position, and the mod knocks out or kills the NPC itself.
static class MadmanCombatPatch
{
    // Set while we knock out / kill an NPC ourselves, so the patches below
    // let those calls through untouched.
    public static bool Busy;

    public static float? CurrentHealth(NPCHealth h)
    {
        // Names are tried in order, and the first one holding a float is used. Null means none
        // matched.
        foreach (var n in new[] { "Health", "CurrentHealth", "currentHealth" })
            if (Reflect.Get(h, n) is float v) return v;
        return null;
    }

    // Already dying ones (health hit 0, no IsDead yet) don't start the explosion animation again.
    public static bool Alive(NPCHealth h)
    {
        if (Reflect.Flag(h, "IsDead")) return false;
        var hp = CurrentHealth(h);
        // Unknown health counts as alive; only a known value of 0 or below counts as dying.
        return hp == null || hp.Value > 0f;
    }

    // NPC dies — PLUS a raised wanted level: in madmode a madman can't hurt
    // anyone without attracting the police.
    public static void Kill(NPCHealth h)
    {
        // Set before Die so the TakeDamage and setter calls it makes skip the patches. `finally`
        // clears it even if Die throws.
        Busy = true;
        try
        {
            // The wanted level rises only when TryInvoke reports that Die ran.
            if (Reflect.TryInvoke(h, "Die")) WantedLevel.Raise();
        }
        finally { Busy = false; }
    }

    public static bool KnockOut(NPCHealth h)
    {
        Busy = true;
        // Either spelling of the method name is accepted.
        try { return Reflect.TryInvoke(h, "KnockOut", "Knockout"); }
        finally { Busy = false; }
    }
}

// Records when the player last held the attack button.
static class PlayerAttack
{
    // false: ANY hit on an NPC counts as a player attack.
    const bool RequireRecentAttack = false;
    static float last = -999f;

    public static bool Allowed => true;

    public static void Tick()
    {
        if (Input.GetMouseButton(0)) last = Time.time;
    }
}

// GUN rule: hooks NPCHealth.TakeDamage.
[HarmonyPatch]
static class MadmanGunPatch
{
    static MethodBase target;
    static bool Prepare()
    {
        // When this returns false, Harmony skips the patch instead of failing to load.
        target = Reflect.Find(typeof(NPCHealth), "TakeDamage");
        if (target == null)
            MelonLogger.Warning("[Madman] NPCHealth.TakeDamage not found, gun rule disabled");
        return target != null;
    }

    static MethodBase TargetMethod() => target;

    static bool Prefix(object __instance)
    {
        // Damage from blasts and from our own kills goes through unchanged.
        if (!MadmanState.Enabled || MadmanState.InBlast || MadmanCombatPatch.Busy) return true;
        var h = __instance as NPCHealth;
        if (h == null) return true;
        // Every hit on an NPC explodes.
        if (!PlayerAttack.Allowed) return true;
        // Boom runs before the Alive check, so hits on dying NPCs still explode, cooldowns
        // permitting.
        ExplosionFx.Boom(h.transform.position, h);
        // Kill only if it was still alive at hit time: otherwise hits on an
        // already-dying (ragdoll-still-moving) NPC go through normally.
        if (!MadmanCombatPatch.Alive(h)) return true;
        // Clears the melee count so a later melee hit on another NPC with this ID starts fresh.
        MeleeTracker.Forget(h.GetInstanceID());
        MadmanCombatPatch.Kill(h); // dies; Kill raises the wanted level
        return false; // skip the game's own damage
    }
}

// MELEE rule: melee damage ends up in the NPC's currentHealth setter.
// We intercept it there: the first hit knocks the NPC out, the second kills it.
[HarmonyPatch]
static class MadmanMeleePatch
{
    static MethodBase target;
    static bool Prepare()
    {
        // The generated setter's name varies: take the first declared method
        // whose name holds both "set_value" and "currentHealth".
        target = typeof(NPCHealth)
            .GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .FirstOrDefault(m => m.Name.Contains("set_value") && m.Name.Contains("currentHealth"));
        if (target == null)
            MelonLogger.Warning("[Madman] currentHealth setter not found, melee rule disabled");
        return target != null;
    }

    static MethodBase TargetMethod() => target;

    // Setter calls on one NPC within 0.15s count as one hit: the first hit
    // knocks out, the second kills (MeleeTracker).
    static readonly Dictionary<int, float> lastEvent = new();

    static bool Prefix(object __instance, object[] __args)
    {
        if (!MadmanState.Enabled || MadmanState.InBlast || MadmanCombatPatch.Busy) return true;
        var h = __instance as NPCHealth;
        if (h == null || __args == null || __args.Length < 2) return true;
        // Only calls whose second argument is true are handled; the first argument is the new
        // health.
        if (!(__args[0] is float v && __args[1] is bool b && b)) return true;
        // Only allow damage moves (value decrease), leave increases (reset/heal) alone.
        var hp = MadmanCombatPatch.CurrentHealth(h);
        // With health at 50, a new value of 49.995 passes through and 40 is intercepted. Health
        // already at 0, or unknown health, is left to the game.
        if (hp == null || hp.Value <= 0f || v >= hp.Value - 0.01f) return true;
        if (!PlayerAttack.Allowed) return true;

        var id = h.GetInstanceID();
        var now = Time.time;
        // Returning false drops the repeat setter calls of one hit; calls at 1.00s and 1.10s count
        // once.
        if (lastEvent.TryGetValue(id, out var last) && now - last < 0.15f) return false; // same event
        lastEvent[id] = now;

        ExplosionFx.Boom(h.transform.position, h); // explodes on EVERY hit — ExplosionFx cooldowns apply
        if (MeleeTracker.RegisterHit(id) >= 2)
        {
            MeleeTracker.Forget(id);
            MadmanCombatPatch.Kill(h); // second hit: the NPC finally dies; Kill raises the wanted level
        }
        else if (!MadmanCombatPatch.KnockOut(h))
        {
            // Writing to __args changes the value the original setter applies, so health drops to
            // 0.
            __args[0] = 0f; // knockdown unavailable → fallback: let the health drop to 0
            return true;
        }
        // After a knockout or a kill, the game's own health change is skipped.
        return false;
    }
}

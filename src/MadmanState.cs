using MelonLoader;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;

namespace MadmanMod;

/// <summary>
/// Global on/off state of the mode and its tuning values.
/// </summary>
public static class MadmanState
{
    public static bool Enabled { get; private set; }

    public static void Set(bool enable)
    {
        // Enabling requires a loaded player; disabling is always allowed.
        if (enable && Player.Local == null)
        {
            MelonLogger.Warning("[Madman] load a save first");
            return;
        }

        Enabled = enable;
        // Combo counts restart on every switch, so hits from before the switch never carry over.
        MeleeTracker.Clear();
        PlayerEffects.Apply(enable);
        MelonLogger.Msg("[Madman] " + (enable ? "ON" : "OFF"));
    }

    public static void Toggle() => Set(!Enabled);

    public static void Reset()
    {
        Enabled = false;
        InBlast = false;
        MeleeTracker.Clear();
        PlayerEffects.Reset();
        ExplosionFx.Reset();
        MelonLogger.Msg("[Madman] reset");
    }

    private static float noPlayerSince;

    /// <summary>
    /// While enabled, resets everything once the local player has been gone for
    /// more than two seconds (e.g. after leaving the save).
    /// </summary>
    public static void Tick()
    {
        if (!Enabled || Player.Local != null)
        {
            noPlayerSince = 0f;
            return;
        }

        // Zero means "not timing yet"; the first tick without a player stamps the time.
        if (noPlayerSince == 0f) noPlayerSince = Time.time;
        else if (Time.time - noPlayerSince > 2f)
        {
            noPlayerSince = 0f;
            Reset();
        }
    }

    public static bool InBlast;

    public const float ComboWindow = 4f;   // seconds between swings before the count resets

    public const float BlastRadius = 4f;
    public const float BlastForce = 600f;
    public const bool BlastKills = true;
}

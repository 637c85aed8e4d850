using System.Collections.Generic;
using UnityEngine;

namespace MadmanMod;

/// <summary>
/// Counts consecutive hits per id within the combo window.
/// </summary>
public static class MeleeTracker
{
    private static readonly Dictionary<int, int> counts = new();      // id -> consecutive hits
    private static readonly Dictionary<int, float> lastHit = new();

    /// <summary>
    /// Counts a hit and returns the current combo count. The count restarts when the
    /// previous hit is older than the combo window.
    /// </summary>
    public static int RegisterHit(int id)
    {
        var now = Time.time;
        // Only a gap strictly greater than the window restarts the count. Hits at 0s and 4s
        // continue a combo; hits at 0s and 4.1s start over at 1.
        if (!lastHit.TryGetValue(id, out var t) || now - t > MadmanState.ComboWindow)
            counts[id] = 0;

        counts[id] = counts.TryGetValue(id, out var c) ? c + 1 : 1;
        lastHit[id] = now;
        return counts[id];
    }

    public static void Forget(int id) { counts.Remove(id); lastHit.Remove(id); }
    public static void Clear() { counts.Clear(); lastHit.Clear(); }
}

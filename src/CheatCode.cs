/*
 * Toggles madman mode after three F8 presses, each under 1.2s after the last.
 */
using UnityEngine;

namespace MadmanMod;

// Triple-tap F8 (within 1.2s) toggles madman mode.
public static class CheatCode
{
    static int taps;
    static float lastTap;

    public static void Tick()
    {
        if (!Input.GetKeyDown(KeyCode.F8)) return;
        var now = Time.unscaledTime;
        // A gap of 1.2s or more restarts the count at 1.
        taps = now - lastTap < 1.2f ? taps + 1 : 1;
        lastTap = now;
        if (taps >= 3)
        {
            taps = 0;
            MadmanState.Toggle();
        }
    }
}

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Il2CppScheduleOne.Combat;
using Il2CppScheduleOne.NPCs;
using MelonLoader;

namespace MadmanMod;

// NPC blast cooldown: while they're still being knocked down by an
// explosion, never start another one on them.
public static class ExplosionFx
{
    // ---- TUNING ----------------------------------------------------------
    // Use the game's own explosion (CombatManager.CreateExplosion).
    const bool UseGameExplosion = true;
    // Also run our own blast (damage, push, visual) on top of the game's.
    const bool KeepOwnBlast = false;
    // Minimum gap between two explosions on the same NPC.
    const float NpcCooldown = 0.75f;
    // MIN gap between ANY two explosions. If three NPCs are hit at once,
    // only the first one explodes.
    const float GlobalCooldown = 0.25f;
    // Ragdoll following: explode once the body has settled, capped at
    // MaxFollowSeconds.
    const bool FollowRagdoll = true;
    const float MinFollowSeconds = 0.25f;
    const float MaxFollowSeconds = 1.0f;
    const float SettleDistance = 0.1f;
    const float DamageRadius = 6f;
    const float MaxDamage = 200f;
    const float PushRadius = 8f;
    const float MaxPush = 15f;
    // ----------------------------------------------------------------------

    static CombatManager combat;
    static readonly Dictionary<int, float> lastNpc = new();
    static object dataObj;
    static float lastAny = 0f;

    // How long the NPC is followed after being hit (position sampling per frame).
    const float FollowSeconds = 0.2f;

    // hit = the ragdoll's CURRENT position (where the bullet/melee connected).
    // `primary` = the NPC thing that was hit (NPCHealth) — we look for its body.
    public static void Boom(Vector3 pos, NPCHealth primary, bool follow = false)
    {
        var now = Time.time;
        var id = primary.GetInstanceID();
        // The global gap is checked first, and neither timestamp is updated on a rejected hit, so
        // a blocked hit never pushes back later explosions.
        if (now - lastAny < GlobalCooldown) return;
        if (lastNpc.TryGetValue(id, out var t) && now - t < NpcCooldown) return;
        lastAny = now;
        lastNpc[id] = now;

        // Find the NPC's SkinnedMeshRenderer (ragdoll body): its position is
        // taken from the renderer's bounds.
        var body = FindBody(primary);
        // Falls back from the renderer's centre to the NPC position, then to the hit point.
        var start = BodyPoint(body, primary, pos);
        // Explode where the body is after a short fixed delay.
        MelonCoroutines.Start(BoomAfter(primary, body, start, id, FollowSeconds));
    }

    static IEnumerator BoomAfter(NPCHealth h, SkinnedMeshRenderer body, Vector3 start, int id, float seconds)
    {
        Vector3 last = start;
        float t = 0f;
        while (t < seconds)
        {
            // Yields before the first sample, so the body gets at least one frame to move.
            yield return null;
            t += Time.deltaTime;
            // If the NPC is destroyed, the explosion still goes off at the last sampled point.
            if (h == null) break;
            // Passing `last` as the fallback keeps the previous point when both renderer and NPC
            // are gone.
            last = BodyPoint(body, h, last);
        }
        Explode(last, id);
    }

    static SkinnedMeshRenderer FindBody(NPCHealth h)
    {
        try
        {
            // Searches from the NPC root so that a renderer anywhere on the character is found,
            // not only one under the health component.
            var npc = h.GetComponentInParent<NPC>();
            var root = npc != null ? npc.transform : h.transform;
            return root.GetComponentInChildren<SkinnedMeshRenderer>();
        }
        catch { return null; }
    }

    // Where the body is: torso mesh center (bounds) if there's a renderer,
    // otherwise the NPC's own position.
    static Vector3 BodyPoint(SkinnedMeshRenderer body, NPCHealth h, Vector3 fallback)
    {
        try
        {
            if (body != null) return body.bounds.center;
        }
        catch { }
        return h != null ? h.transform.position : fallback;
    }

    static void Explode(Vector3 pos, int id)
    {
        // Raised 0.5 units above the body centre.
        bool gameBlast = GameExplosion(pos + Vector3.up * 0.5f);
        if (!gameBlast) OwnBlast(pos, id); // backup only when the game's explosion failed
    }

    static IEnumerator BoomWhenSettled(NPCHealth h, Vector3 hitPos)
    {
        int id = h.GetInstanceID();
        Vector3 last = hitPos;
        float elapsed = 0f;
        float sample = 0f;

        while (elapsed < MaxFollowSeconds)
        {
            yield return null;
            elapsed += Time.deltaTime;
            sample += Time.deltaTime;

            if (h == null) break;
            // Samples every 0.15s, so "settled" means less than SettleDistance of movement between
            // samples 0.15s apart.
            if (sample < 0.15f) continue;
            sample = 0f;

            var now = BodyPos(h, last);
            bool settled = Vector3.Distance(now, last) < SettleDistance;
            last = now;

            // Ends early only once MinFollowSeconds has passed; otherwise it explodes at
            // MaxFollowSeconds.
            if (elapsed >= MinFollowSeconds && settled) break;
        }

        Explode(last, id);
    }

    static Vector3 BodyPos(NPCHealth h, Vector3 fallback)
    {
        try
        {
            var npc = h.GetComponentInParent<NPC>();
            var root = npc != null ? npc.transform : h.transform;
            var body = root.GetComponentInChildren<SkinnedMeshRenderer>();
            if (body != null) return body.bounds.center;
        }
        catch { }
        return h != null ? h.transform.position : fallback;
    }

    static bool GameExplosion(Vector3 pos)
    {
        try
        {
            // Cached until Reset, so the scene is searched once per load.
            if (combat == null) combat = UnityEngine.Object.FindObjectOfType<CombatManager>();
            if (combat == null)
            {
                MelonLogger.Warning("[Madman] CombatManager not found");
                return false;
            }
            // Built once and reused. If BuildData throws, dataObj stays null and the next blast
            // tries again.
            if (dataObj == null) dataObj = BuildData();
            // Raised before CreateExplosion so that the damage this explosion deals is not taken
            // by the patches as a new hit.
            MadmanState.InBlast = true;
            MelonCoroutines.Start(ClearGuardLater(0.6f));
            combat.CreateExplosion(pos, (ExplosionData)dataObj);
            return true;
        }
        catch (System.Exception e)
        {
            MelonLogger.Warning("[Madman] CreateExplosion failed: " + e.Message);
            return false;
        }
    }

    static IEnumerator ClearGuardLater(float seconds)
    {
        float t = 0f;
        // Uses scaled time, so the guard lasts longer while the game runs slowed.
        while (t < seconds) { t += Time.deltaTime; yield return null; }
        MadmanState.InBlast = false;
    }

    // ExplosionData construction: first try a preset that already exists (a
    // static field/property of the type), then whatever writable numeric
    // members the type has. The member list is logged when no preset is found.
    static object BuildData()
    {
        var t = typeof(ExplosionData);

        // 1) Preset search: a static member whose type is ExplosionData.
        foreach (var m in t.GetMembers(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
        {
            object v = null;
            try
            {
                if (m is System.Reflection.FieldInfo f && f.FieldType == t) v = f.GetValue(null);
                else if (m is System.Reflection.PropertyInfo p && p.PropertyType == t && p.GetIndexParameters().Length == 0) v = p.GetValue(null);
            }
            catch { }
            // The first static member with a non-null value wins.
            if (v != null) { MelonLogger.Msg($"[Madman] using ExplosionData preset '{m.Name}'"); return v; }
        }

        MelonLogger.Msg("[Madman] ExplosionData members: " + string.Join(", ",
            t.GetMembers(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
             .Where(m => m is System.Reflection.FieldInfo || m is System.Reflection.PropertyInfo)
             .Select(m => m.Name + ":" + (((m as System.Reflection.FieldInfo)?.FieldType ?? (m as System.Reflection.PropertyInfo).PropertyType).Name))));

        // Reached only when no preset exists. Members that are missing are logged and left at
        // their defaults.
        var data = new ExplosionData();
        SetNum(data, "DamageRadius", DamageRadius);
        SetNum(data, "MaxDamage", MaxDamage);
        SetNum(data, "PushForceRadius", PushRadius);
        SetNum(data, "MaxPushForce", MaxPush);
        return data;
    }

    static void SetNum(object boxed, string name, float value)
    {
        var t = boxed.GetType();
        var f = t.GetField(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
        // Converts to the member's own numeric type; a float 6 becomes int 6. A member type that
        // can't be converted throws, and GameExplosion then falls back to OwnBlast.
        if (f != null) { f.SetValue(boxed, System.Convert.ChangeType(value, f.FieldType)); return; }
        var p = t.GetProperty(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
        if (p != null && p.CanWrite) { p.SetValue(boxed, System.Convert.ChangeType(value, p.PropertyType)); return; }
        MelonLogger.Warning($"[Madman] ExplosionData has no '{name}'");
    }

    static void OwnBlast(Vector3 pos, int skipNpcId)
    {
        SpawnVisual(pos);
        // Kills made here pass through the hit patches instead of setting off more explosions.
        MadmanState.InBlast = true; // our own damage doesn't trigger the hit rules
        try
        {
            // Seeded with the exploding NPC so its own blast never kills it; the set also keeps an
            // NPC with several colliders from being killed twice.
            var seen = new HashSet<int> { skipNpcId };
            foreach (var col in Physics.OverlapSphere(pos, MadmanState.BlastRadius))
            {
                // Player colliders get neither damage nor push.
                if (col.GetComponentInParent<Il2CppScheduleOne.PlayerScripts.Player>() != null) continue; // the player is skipped
                var nh = col.GetComponentInParent<NPCHealth>();
                if (nh != null && seen.Add(nh.GetInstanceID()) && !Reflect.Flag(nh, "IsDead"))
                    MadmanCombatPatch.Kill(nh);
                var rb = col.attachedRigidbody;
                // Pushes every rigidbody in the 4-unit sphere, ragdoll parts included, with an
                // upward modifier of 0.5.
                if (rb != null) rb.AddExplosionForce(MadmanState.BlastForce, pos, MadmanState.BlastRadius, 0.5f);
            }
        }
        catch (System.Exception e) { MelonLogger.Warning("[Madman] blast failed: " + e.Message); }
        finally { MadmanState.InBlast = false; }
    }

    // Visual only: a bright sphere that grows and disappears.
    static void SpawnVisual(Vector3 pos)
    {
        try
        {
            var sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // Without its collider the sphere doesn't block or shove anything while it grows.
            UnityEngine.Object.Destroy(sphere.GetComponent<Collider>());
            sphere.transform.position = pos;
            var sh = Shader.Find("Unlit/Color") ?? Shader.Find("Sprites/Default");
            var r = sphere.GetComponent<Renderer>();
            if (sh != null && r != null)
            {
                r.material = new Material(sh);
                r.material.color = new Color(1f, 0.5f, 0.1f, 1f);
            }
            MelonCoroutines.Start(Expand(sphere));
        }
        catch (System.Exception e) { MelonLogger.Warning("[Madman] blast visual failed: " + e.Message); }
    }

    // The game's CombatManager can go stale after the scene has changed —
    // lose the references on load.
    public static void Reset()
    {
        combat = null;
        // Per-NPC times refer to instance IDs from the old scene, so they are dropped.
        lastAny = 0f;
        lastNpc.Clear();
    }

    static IEnumerator Expand(GameObject go)
    {
        float life = 0f;
        while (life < 0.35f)
        {
            // Stops quietly if the sphere was destroyed elsewhere.
            if (go == null) yield break;
            life += Time.deltaTime;
            // Scale goes from 0.5 to 8 over 0.35s; halfway, at 0.175s, it is 4.25.
            go.transform.localScale = Vector3.one * Mathf.Lerp(0.5f, 8f, life / 0.35f);
            yield return null;
        }
        if (go != null) UnityEngine.Object.Destroy(go);
    }
}

// Stand-in for the game's own types (the Il2CppScheduleOne.* namespaces of Assembly-CSharp):
// the plain work from their input. Damage lowers health and health at 0 kills; an explosion
// damages the NPCs within its radius by distance (not those knocked out); effects are listed on the player until cleared.
// Deaths, knock-outs, explosions and pursuit changes each print a line. The methods that the mod
// patches are not inlined, so that no caller skips the patch.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Il2CppScheduleOne.Combat;
using Il2CppScheduleOne.FX;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Il2CppScheduleOne.PlayerScripts
{
    public class Player : MonoBehaviour
    {
        public static Player Local;
        public readonly PlayerCrimeData CrimeData = new();
        // The effects now on the player, by name.
        public readonly List<string> Effects = new();
    }

    public enum EPursuitLevel { None, Lethal }

    public class PlayerCrimeData
    {
        public EPursuitLevel CurrentPursuitLevel;
        public Vector3 LastKnownPosition;
        public float LastSightedTime;

        public void SetPursuitLevel(EPursuitLevel level)
        {
            CurrentPursuitLevel = level;
            Console.WriteLine("[Game] pursuit level " + level);
        }

        public void RecordLastKnownPosition(bool resetTimeSinceSighted)
        {
            LastKnownPosition = Player.Local.transform.position;
            if (resetTimeSinceSighted) LastSightedTime = Time.time;
        }
    }
}

namespace Il2CppScheduleOne.NPCs
{
    public class NPC : MonoBehaviour { }

    public class NPCHealth : MonoBehaviour
    {
        public float currentHealth = 100f;
        public bool IsDead, IsKnockedOut;
        public float Health => currentHealth;
        string Name => gameObject.name;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TakeDamage(float damage)
        {
            // A knocked-out body lies out of harm's way.
            if (IsDead || IsKnockedOut) return;
            currentHealth = Math.Max(0f, currentHealth - damage);
            Console.WriteLine($"[Game] {Name} takes {damage:0.0} damage, health {currentHealth:0.0}");
            if (currentHealth <= 0f) Die();
        }

        // The networked health's setter: melee damage goes through it.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void sync_set_value_currentHealth(float value, bool asServer)
        {
            if (IsDead) return;
            currentHealth = value;
            if (value <= 0f) Die();
        }

        public void Die()
        {
            if (IsDead) return;
            IsDead = true;
            currentHealth = 0f;
            Console.WriteLine($"[Game] {Name} died");
        }

        public void KnockOut()
        {
            IsKnockedOut = true;
            Console.WriteLine($"[Game] {Name} knocked out");
        }
    }
}

namespace Il2CppScheduleOne.Combat
{
    public class ExplosionData
    {
        public float DamageRadius = 4f, MaxDamage = 100f, PushForceRadius = 6f, MaxPushForce = 10f;
    }

    public class CombatManager : MonoBehaviour
    {
        public void CreateExplosion(Vector3 origin, ExplosionData data)
        {
            Console.WriteLine($"[Game] explosion at {origin}");
            foreach (NPCHealth h in Object.All(typeof(NPCHealth)))
            {
                var near = 1f - Vector3.Distance(h.transform.position, origin) / data.DamageRadius;
                if (near > 0f) h.TakeDamage(data.MaxDamage * near * near);
            }
            foreach (Rigidbody rb in Object.All(typeof(Rigidbody)))
                rb.AddExplosionForce(data.MaxPushForce, origin, data.PushForceRadius, 0f);
        }
    }
}

namespace Il2CppScheduleOne.FX
{
    // Goes off once its fuse has burnt down.
    public class CountdownExplosion : MonoBehaviour
    {
        public float Fuse = 3f;
        readonly float armedAt = Time.time;
        bool done;

        public override void Update()
        {
            if (done || Time.time - armedAt < Fuse) return;
            done = true;
            Trigger();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Trigger()
        {
            Object.FindObjectOfType<CombatManager>().CreateExplosion(transform.position, new ExplosionData());
            Destroy(this);
        }
    }
}

namespace Il2CppScheduleOne.Effects
{
    // An effect asset, made anew or as a wrapper around a pointer like the game's wrapper types.
    public abstract class Effect : Object
    {
        protected Effect() { }
        protected Effect(IntPtr pointer) : base(pointer) { }

        public virtual void ApplyToPlayer(Player player)
        {
            if (!player.Effects.Contains(GetType().Name)) player.Effects.Add(GetType().Name);
        }

        public void ClearFromPlayer(Player player) => player.Effects.Remove(GetType().Name);
    }

    public class Sneaky : Effect { public Sneaky() { } public Sneaky(IntPtr pointer) : base(pointer) { } }
    public class Energizing : Effect { public Energizing() { } public Energizing(IntPtr pointer) : base(pointer) { } }
    public class AntiGravity : Effect { public AntiGravity() { } public AntiGravity(IntPtr pointer) : base(pointer) { } }
    public class Athletic : Effect { public Athletic() { } public Athletic(IntPtr pointer) : base(pointer) { } }

    // Arms a countdown explosion on whoever takes it.
    public class Explosive : Effect
    {
        public Explosive() { }
        public Explosive(IntPtr pointer) : base(pointer) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ApplyToNPC(NPC npc) => npc.gameObject.AddComponent<CountdownExplosion>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void ApplyToPlayer(Player player)
        {
            base.ApplyToPlayer(player);
            player.gameObject.AddComponent<CountdownExplosion>();
        }
    }
}

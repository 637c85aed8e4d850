// Stand-in for the host: it loads the mod as MelonLoader does, registers its console commands as
// S1API does, and plays the game's part: the scene, the frame loop and the lines it reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Il2CppInterop.Runtime;
using Il2CppScheduleOne.Combat;
using Il2CppScheduleOne.Effects;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using S1API.Console;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host;

public static class Game
{
    const float FrameSeconds = 0.02f;
    public const float ShotDamage = 25f, PunchDamage = 20f;

    static MelonMod mod;
    static readonly Dictionary<string, BaseConsoleCommand> commands = new();
    public static NPCHealth[] Npcs = Array.Empty<NPCHealth>();

    // Once: the mod's Harmony patches, its MelonMod and its commands; then the save is loaded.
    public static void Start()
    {
        if (mod != null) return;
        var asm = Assembly.Load("MadmanMod");
        var info = asm.GetCustomAttribute<MelonInfoAttribute>();
        // Only the Harmony patches, the mod instance and its commands are set up here; MelonLoader
        // also calls a mod's initialisation callbacks such as OnInitializeMelon, which this host
        // never calls.
        new Harmony(info.Name).PatchAll(asm);
        mod = (MelonMod)Activator.CreateInstance(info.SystemType);
        foreach (var t in asm.GetTypes().Where(t => t.IsSubclassOf(typeof(BaseConsoleCommand)) && !t.IsAbstract))
        {
            var c = (BaseConsoleCommand)Activator.CreateInstance(t);
            commands[c.CommandWord.ToLowerInvariant()] = c;
        }
        Load();
    }

    // Builds the scene anew, then runs a few seconds of frames: the game's clock is never at 0
    // when a save is loaded.
    public static void Load()
    {
        Leave();
        var me = new GameObject("Player");
        me.AddComponent<Collider>();
        me.AddComponent<Rigidbody>();
        Player.Local = me.AddComponent<Player>();
        Npcs = new[] { AddNpc("NPC 1", 0f, 8f), AddNpc("NPC 2", 3f, 8f), AddNpc("NPC 3", 0f, 100f) };
        new GameObject("CombatManager").AddComponent<CombatManager>();
        new Sneaky(); new Energizing(); new AntiGravity(); new Athletic(); new Explosive();
        Wait(3f);
    }

    static NPCHealth AddNpc(string name, float x, float z)
    {
        var go = new GameObject(name);
        go.transform.position = new Vector3(x, 0f, z);
        go.AddComponent<Collider>();
        go.AddComponent<Rigidbody>();
        go.AddComponent<SkinnedMeshRenderer>();
        go.AddComponent<NPC>();
        return go.AddComponent<NPCHealth>();
    }

    // Leaving the save unloads all of it, the local player too.
    public static void Leave()
    {
        foreach (var o in Resources.FindObjectsOfTypeAll(Il2CppType.From(typeof(Object)))) Object.Destroy(o);
    }

    public static void Frame()
    {
        Time.deltaTime = FrameSeconds;
        Time.time += FrameSeconds;
        Time.unscaledTime += FrameSeconds;
        mod.OnUpdate();
        foreach (MonoBehaviour b in Resources.FindObjectsOfTypeAll(Il2CppType.From(typeof(MonoBehaviour)))) b.Update();
        MelonCoroutines.Step();
        Input.KeysDown.Clear();
        Input.MouseButtons.Clear();
    }

    public static void Wait(float seconds)
    {
        for (int i = (int)Math.Round(seconds / FrameSeconds); i > 0; i--) Frame();
    }

    // Each line runs one frame; wait and load run their own.
    public static void Run(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        var arg = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "key": Input.KeysDown.Add(Enum.Parse<KeyCode>(arg, true)); break;
            case "shoot": Input.MouseButtons.Add(0); Npc(arg).TakeDamage(ShotDamage); break;
            case "punch":
                Input.MouseButtons.Add(0);
                Npc(arg).sync_set_value_currentHealth(Npc(arg).Health - PunchDamage, true);
                break;
            case "explosive":
                var e = Object.FindObjectOfType<Explosive>();
                if (arg == "player") e.ApplyToPlayer(Player.Local);
                else e.ApplyToNPC(Npc(arg).gameObject.GetComponent<NPC>());
                break;
            case "wait": Wait(float.Parse(arg, CultureInfo.InvariantCulture)); return;
            case "leave": Leave(); break;
            case "load": Load(); return;
            case "status": Status(); break;
            default:
                if (commands.TryGetValue(words[0].ToLowerInvariant(), out var c)) c.ExecuteCommand(words.Skip(1).ToList());
                else Console.WriteLine("unknown line: " + line);
                break;
        }
        Frame();
    }

    static NPCHealth Npc(string n) => Npcs[int.Parse(n) - 1];

    static void Status()
    {
        if (Player.Local == null) { Console.WriteLine("no save loaded"); return; }
        foreach (var h in Npcs)
            Console.WriteLine($"{h.gameObject.name}: health {h.Health:0.0}{(h.IsDead ? ", dead" : h.IsKnockedOut ? ", knocked out" : "")}");
        var p = Player.Local;
        Console.WriteLine($"Player: effects [{string.Join(", ", p.Effects)}], pursuit {p.CrimeData.CurrentPursuitLevel}");
    }
}

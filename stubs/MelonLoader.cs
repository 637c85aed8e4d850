// Stand-in for MelonLoader: the mod's base class, its attributes, the log (one line each on
// standard output) and coroutines, which the host steps once a frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace MelonLoader;

public abstract class MelonMod
{
    public virtual void OnUpdate() { }
}

[AttributeUsage(AttributeTargets.Assembly)]
public class MelonInfoAttribute : Attribute
{
    public Type SystemType { get; }
    public string Name { get; }

    public MelonInfoAttribute(Type type, string name, string version, string author)
    {
        SystemType = type; Name = name;
    }
}

[AttributeUsage(AttributeTargets.Assembly)]
public class MelonGameAttribute : Attribute
{
    public MelonGameAttribute(string developer, string name) { }
}

public static class MelonLogger
{
    public static void Msg(string text) => Console.WriteLine(text);
    public static void Warning(string text) => Console.WriteLine("[Warning] " + text);
}

public static class MelonCoroutines
{
    static readonly List<IEnumerator> running = new();

    public static object Start(IEnumerator routine) { running.Add(routine); return routine; }

    // Called by the host once a frame: each running coroutine goes on to its next yield.
    public static void Step()
    {
        foreach (var r in running.ToArray())
            if (!r.MoveNext()) running.Remove(r);
    }
}

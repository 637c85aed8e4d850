/*
 * Name-based reflection helpers covering public and non-public, instance and static members,
 * including inherited static ones. Get reads a property or field, and Flag reads one as a bool.
 * TryInvoke and Invoke call methods by name. When the invoked method throws, both log the
 * exception and return false instead of rethrowing.
 */
using System;
using System.Linq;
using System.Reflection;
using MelonLoader;

namespace MadmanMod;

/// <summary>
/// Reflection helpers for reading members and calling methods by name.
/// </summary>
internal static class Reflect
{
    private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic
                                   | BindingFlags.Instance | BindingFlags.Static
                                   | BindingFlags.FlattenHierarchy;

    /// <summary>
    /// Resolves a method by name, preferring the overload with the fewest parameters.
    /// </summary>
    public static MethodBase Find(Type t, string name) =>
        t.GetMethods(All)
         .Where(m => m.Name == name)
         .OrderBy(m => m.GetParameters().Length)
         .FirstOrDefault();

    public static object Get(object o, string name)
    {
        if (o == null) return null;
        var t = o.GetType();
        // The property is tried first. If it is missing or its getter throws, a field of the same
        // name is tried, and null results if neither yields a value.
        var p = t.GetProperty(name, All);
        if (p != null) { try { return p.GetValue(o); } catch { } }
        var f = t.GetField(name, All);
        if (f != null) { try { return f.GetValue(o); } catch { } }
        return null;
    }

    /// <summary>
    /// A missing member, a null value or a non-bool value all give false.
    /// </summary>
    public static bool Flag(object o, string name) =>
        Get(o, name) is bool b && b;

    /// <summary>
    /// Calls whichever of these the game has, in order.
    /// </summary>
    public static bool TryInvoke(object o, params string[] names)
    {
        // Names are tried in order, and the first one that is found and runs without throwing ends
        // the loop. One that throws is logged, and the next name is tried.
        foreach (var n in names)
        {
            var m = Find(o.GetType(), n);
            if (m == null) continue;
            try
            {
                // Every parameter gets a default value: a zero-like value for value types and null
                // otherwise. For example, (int, string) receives (0, null).
                var args = m.GetParameters()
                    .Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null)
                    .ToArray();
                m.Invoke(o, args);
                return true;
            }
            catch (Exception e) { MelonLogger.Warning($"[Madman] {n} failed: {e.Message}"); }
        }
        MelonLogger.Warning($"[Madman] none of [{string.Join(", ", names)}] found on {o.GetType().Name}");
        return false;
    }

    public static bool Invoke(object o, string name, params object[] args)
    {
        // Picks the first method whose name and parameter count match the given arguments. The
        // argument types are not compared.
        var m = o.GetType().GetMethods(All)
            .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
        if (m == null) return false;
        try { m.Invoke(o, args); return true; }
        catch (Exception e) { MelonLogger.Warning($"[Madman] {name} threw: {e.Message}"); return false; }
    }
}

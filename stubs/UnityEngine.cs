// Stand-in for UnityEngine: a flat scene of GameObjects (no hierarchy) whose objects live until
// destroyed. Only the members that the mod and the host call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Object
{
    // The native objects that exist, by pointer; a destroyed one is gone from here.
    static readonly Dictionary<IntPtr, Object> live = new();
    static long lastPointer;

    public IntPtr Pointer { get; }

    public Object() { Pointer = new IntPtr(++lastPointer); live[Pointer] = this; }

    // A wrapper around a native object that already exists, as Il2CppInterop makes them.
    public Object(IntPtr pointer) => Pointer = pointer;

    public int GetInstanceID() => (int)Pointer;

    public static T FindObjectOfType<T>() where T : Object => live.Values.OfType<T>().FirstOrDefault();

    internal static Object[] All(Type type) => live.Values.Where(type.IsInstanceOfType).ToArray();

    public static void Destroy(Object obj) { if (!Gone(obj)) live[obj.Pointer].OnDestroy(); }

    internal virtual void OnDestroy() => live.Remove(Pointer);

    // As in Unity, a destroyed object equals null.
    static bool Gone(Object o) => o is null || !live.ContainsKey(o.Pointer);
    public static bool operator ==(Object a, Object b) => Gone(a) || Gone(b) ? Gone(a) && Gone(b) : a.Pointer == b.Pointer;
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object o) => o is Object b && this == b;
    public override int GetHashCode() => Pointer.GetHashCode();
}

public class GameObject : Object
{
    internal readonly List<Component> components = new();
    public string name;
    public Transform transform { get; }

    public GameObject(string name = "GameObject") { this.name = name; transform = AddComponent<Transform>(); }

    public static GameObject CreatePrimitive(PrimitiveType type)
    {
        var go = new GameObject(type.ToString());
        go.AddComponent<Collider>();
        go.AddComponent<Renderer>();
        return go;
    }

    public T AddComponent<T>() where T : Component, new()
    {
        var c = new T { gameObject = this };
        components.Add(c);
        return c;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    internal override void OnDestroy()
    {
        foreach (var c in components.ToArray()) Destroy(c);
        base.OnDestroy();
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    // The scene is flat: parent and children are the component's own GameObject.
    public T GetComponentInParent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>() => gameObject.GetComponent<T>();

    internal override void OnDestroy()
    {
        gameObject.components.Remove(this);
        base.OnDestroy();
    }
}

public class Transform : Component
{
    public Vector3 position;
    public Vector3 localScale = Vector3.one;
}

// The host calls Update on each one once a frame.
public class MonoBehaviour : Component
{
    public virtual void Update() { }
}

public class Collider : Component
{
    public Rigidbody attachedRigidbody => gameObject.GetComponent<Rigidbody>();
}

public class Rigidbody : Component
{
    public Vector3 velocity;

    // An impulse away from the centre, weaker with distance, none past the radius.
    public void AddExplosionForce(float force, Vector3 center, float radius, float upwardsModifier)
    {
        var d = Vector3.Distance(transform.position, center);
        if (d > radius) return;
        velocity = velocity + ((transform.position - center).normalized + Vector3.up * upwardsModifier) * (force * (1f - d / radius));
    }
}

public class Renderer : Component
{
    public Material material;
    public Bounds bounds => new() { center = transform.position };
}

public class SkinnedMeshRenderer : Renderer { }

public struct Bounds
{
    public Vector3 center;
}

public class Shader
{
    public string name;
    public static Shader Find(string name) => new() { name = name };
}

public class Material
{
    public Shader shader;
    public Color color;
    public Material(Shader shader) => this.shader = shader;
}

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
}

public enum PrimitiveType { Sphere }

public enum KeyCode { F8 }

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

    public static Vector3 up => new(0f, 1f, 0f);
    public static Vector3 one => new(1f, 1f, 1f);
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    public Vector3 normalized => magnitude > 0f ? this * (1f / magnitude) : this;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float f) => new(a.x * f, a.y * f, a.z * f);
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public override string ToString() => FormattableString.Invariant($"({x:0.00}, {y:0.00}, {z:0.00})");
}

public static class Mathf
{
    public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
}

// Set by the host's frame loop.
public static class Time
{
    public static float time, unscaledTime, deltaTime;
}

public static class Input
{
    // What the host holds down for the current frame.
    public static readonly HashSet<KeyCode> KeysDown = new();
    public static readonly HashSet<int> MouseButtons = new();

    public static bool GetKeyDown(KeyCode key) => KeysDown.Contains(key);
    public static bool GetMouseButton(int button) => MouseButtons.Contains(button);
}

public static class Resources
{
    public static Object[] FindObjectsOfTypeAll(Il2CppSystem.Type type) => Object.All(type.Managed);
}

public static class Physics
{
    // The colliders whose position lies within the radius, nearest first.
    public static Collider[] OverlapSphere(Vector3 position, float radius) =>
        Object.All(typeof(Collider)).Cast<Collider>()
            .Select(c => (c, d: Vector3.Distance(c.transform.position, position)))
            .Where(x => x.d <= radius).OrderBy(x => x.d).Select(x => x.c).ToArray();
}

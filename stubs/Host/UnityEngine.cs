// Stand-in for the Unity engine, not the engine: objects, components and a frame loop reduced to
// what the plug-in and its host touch. Time.Step runs one frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

/// <summary>
/// Unlike Unity's Object, this stub does not override ==, so a destroyed object never compares
/// equal to null.
/// </summary>
public class Object
{
    private static int _lastId;
    private readonly int _id = ++_lastId;

    public virtual string name { get; set; } = string.Empty;

    public int GetInstanceID() => _id;

    /// <summary>Destroys a whole object or one behaviour; OnDestroy runs at once.</summary>
    public static void Destroy(Object obj)
    {
        if (obj is GameObject go)
        {
            foreach (var child in go.transform.Children.ToList())
            {
                Destroy(child.gameObject);
            }

            foreach (var behaviour in go.Components.OfType<MonoBehaviour>().ToList())
            {
                Destroy(behaviour);
            }
        }
        else if (obj is MonoBehaviour behaviour && MonoBehaviour.Live.Remove(behaviour))
        {
            behaviour.gameObject.Components.Remove(behaviour);
            behaviour.Call("OnDestroy");
        }
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }

    public Transform transform => gameObject.transform;

    public override string name
    {
        get => gameObject.name;
        set => gameObject.name = value;
    }

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

    public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
}

public class GameObject : Object
{
    internal readonly List<Component> Components = new();

    public GameObject(string name = "GameObject")
    {
        this.name = name;
        transform = new Transform { gameObject = this };
        Components.Add(transform);
    }

    public Transform transform { get; }

    /// <summary>Adds a component; a behaviour's Awake runs at once, as the engine does.</summary>
    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        Components.Add(component);
        if (component is MonoBehaviour behaviour)
        {
            MonoBehaviour.Live.Add(behaviour);
            // Only Awake is sent; this stub never calls OnEnable or Start, which Unity sends after
            // Awake and before the first Update.
            behaviour.Call("Awake");
        }

        return component;
    }

    public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

    public T GetComponentInChildren<T>()
    {
        var own = GetComponent<T>();
        return own != null ? own : transform.Children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
    }

    public T GetComponentInParent<T>()
    {
        var own = GetComponent<T>();
        return own != null || transform.parent == null ? own : transform.parent.gameObject.GetComponentInParent<T>();
    }
}

public class Transform : Component
{
    private Transform _parent;

    internal readonly List<Transform> Children = new();

    /// <summary>
    /// position and forward are plain stored values here: re-parenting never changes them, whereas
    /// Unity derives world position from the parent and forward from the rotation.
    /// </summary>
    public Vector3 position { get; set; }

    public Vector3 forward { get; set; } = Vector3.forward;

    public Transform parent
    {
        get => _parent;
        set
        {
            _parent?.Children.Remove(this);
            _parent = value;
            _parent?.Children.Add(this);
        }
    }
}

public class MonoBehaviour : Component
{
    internal static readonly List<MonoBehaviour> Live = new();

    private readonly List<IEnumerator> _coroutines = new();

    /// <summary>Runs the routine to its first yield; each later frame resumes it once.</summary>
    public void StartCoroutine(IEnumerator routine)
    {
        if (routine.MoveNext())
        {
            _coroutines.Add(routine);
        }
    }

    internal void Call(string message)
    {
        GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
    }

    internal static void RunFrame()
    {
        var live = Live.ToList();
        foreach (var behaviour in live)
        {
            behaviour.Call("Update");
        }

        foreach (var behaviour in live.Where(Live.Contains))
        {
            foreach (var routine in behaviour._coroutines.ToList())
            {
                // Whatever the routine yields is ignored, so a yielded wait still resumes on the
                // very next frame, unlike Unity.
                if (!routine.MoveNext())
                {
                    behaviour._coroutines.Remove(routine);
                }
            }
        }
    }
}

public class Sprite : Object
{
}

public static class Time
{
    public static float unscaledDeltaTime { get; private set; }

    /// <summary>One frame of the engine's loop, lasting the given seconds.</summary>
    public static void Step(float seconds)
    {
        unscaledDeltaTime = seconds;
        MonoBehaviour.RunFrame();
    }
}

public static class Mathf
{
    public static int Clamp(int value, int min, int max) => Math.Min(Math.Max(value, min), max);
}

public struct Vector3
{
    public float x;
    public float y;
    public float z;

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static Vector3 up => new(0f, 1f, 0f);

    public static Vector3 forward => new(0f, 0f, 1f);

    public static float Distance(Vector3 a, Vector3 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);

    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
}

public struct Quaternion
{
    public static Quaternion identity => default;
}

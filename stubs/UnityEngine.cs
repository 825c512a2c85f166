/*
 * Stand-in for the engine's object model (UnityEngine): objects that can be destroyed, game
 * objects with their components and transforms, behaviours whose message methods are found by
 * name, and the host-side calls that run a frame and press a key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine;

public class Object
{
    internal bool destroyed;

    public virtual string name { get; set; }

    // Not null and not destroyed.
    public static implicit operator bool(Object obj) => obj != null && !obj.destroyed;

    /// <summary>
    /// Destruction happens at once here, with OnDisable and OnDestroy sent during the call, unlike
    /// Unity, which destroys the object at the end of the current frame.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (obj is GameObject gameObject) gameObject.DestroyAll();
        else if (obj is Component component) component.gameObject.Remove(component);
        else if (obj != null) obj.destroyed = true;
    }
}

public sealed class GameObject : Object
{
    internal static readonly List<GameObject> all = new List<GameObject>();
    private readonly List<Component> components = new List<Component>();

    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
        transform.Attach(this);
        all.Add(this);
        foreach (var type in components.Where(type => type != typeof(RectTransform)))
        {
            AddComponent(type);
        }
    }

    public Transform transform { get; }
    public int layer { get; set; }
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

    /// <summary>
    /// Only the flag changes in this stub and no OnEnable or OnDisable is sent, unlike Unity, which
    /// sends them when the object's active state in the hierarchy changes.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        var component = (Component)Activator.CreateInstance(type, true);
        component.Attach(this);
        components.Add(component);
        if (component is MonoBehaviour behaviour)
        {
            // Awake is sent even when the object is inactive, unlike Unity, which holds Awake back
            // until the object first becomes active.
            behaviour.Send("Awake");
            if (activeInHierarchy) behaviour.Send("OnEnable");
        }
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    internal IEnumerable<Component> Components => components.ToArray();

    public T GetComponentInChildren<T>(bool includeInactive = false) => InChildren<T>(includeInactive).FirstOrDefault();

    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => InChildren<T>(includeInactive).ToArray();

    private IEnumerable<T> InChildren<T>(bool includeInactive)
    {
        if (!includeInactive && !activeInHierarchy) return Enumerable.Empty<T>();
        return components.OfType<T>().Concat(transform.Children.SelectMany(child => child.gameObject.InChildren<T>(includeInactive)));
    }

    public T GetComponentInParent<T>()
    {
        for (var current = transform; current; current = current.parent)
        {
            var found = current.gameObject.GetComponent<T>();
            if (found != null) return found;
        }
        return default;
    }

    internal void Remove(Component component)
    {
        if (component is MonoBehaviour behaviour)
        {
            if (activeInHierarchy) behaviour.Send("OnDisable");
            behaviour.Send("OnDestroy");
        }
        components.Remove(component);
        component.destroyed = true;
    }

    internal void DestroyAll()
    {
        foreach (var child in transform.Children.ToArray()) child.gameObject.DestroyAll();
        foreach (var component in components.ToArray()) Remove(component);
        transform.SetParent(null, false);
        transform.destroyed = destroyed = true;
        all.Remove(this);
    }
}

public class Component : Object
{
    public GameObject gameObject { get; private set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }

    internal void Attach(GameObject owner) => gameObject = owner;

    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
}

public class Behaviour : Component
{
}

public class MonoBehaviour : Behaviour
{
    // Calls a message method (Awake, Update, ...) declared on the behaviour's own classes.
    internal void Send(string message)
    {
        for (var type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
        {
            var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                null, Type.EmptyTypes, null);
            if (method == null) continue;
            try
            {
                method.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return;
        }
    }
}

public class Transform : Component
{
    private readonly List<Transform> children = new List<Transform>();

    public Transform parent { get; private set; }
    public Vector3 position { get; set; }
    public int childCount => children.Count;
    internal IEnumerable<Transform> Children => children;

    public void SetParent(Transform parent, bool worldPositionStays)
    {
        this.parent?.children.Remove(this);
        this.parent = parent;
        parent?.children.Add(this);
    }

    // A direct child with that name.
    public Transform Find(string name) => children.FirstOrDefault(child => child.name == name);

    /// <summary>
    /// A root transform gives 0 here, unlike Unity, which gives its index among the scene's root
    /// objects.
    /// </summary>
    public int GetSiblingIndex() => parent ? parent.children.IndexOf(this) : 0;

    public void SetAsLastSibling()
    {
        if (!parent) return;
        parent.children.Remove(this);
        parent.children.Add(this);
    }

    public bool IsChildOf(Transform parent)
    {
        for (var current = this; current; current = current.parent)
        {
            if (current == parent) return true;
        }
        return false;
    }
}

public sealed class RectTransform : Transform
{
    public Vector2 anchorMin { get; set; }
    public Vector2 anchorMax { get; set; }
    public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 sizeDelta { get; set; }
    public Vector2 anchoredPosition { get; set; }
    public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
}

public static class Time
{
    public static float unscaledDeltaTime { get; internal set; }
}

public enum KeyCode
{
    None = 0,
    F8 = 289,
}

public static class Input
{
    internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

    public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
    /// <summary>
    /// True from Host.Press until the end of the next RunFrame, the same as GetKeyDown, unlike
    /// Unity, where GetKey stays true for as long as the key is held.
    /// </summary>
    public static bool GetKey(KeyCode key) => pressed.Contains(key);
}

// Host-side: what the engine does between the plug-in's calls.
public static class Host
{
    // The key goes down in the next frame and is forgotten after it.
    public static void Press(KeyCode key) => Input.pressed.Add(key);

    // Update on every behaviour of an active object, then LateUpdate, then the pressed keys are forgotten.
    public static void RunFrame(float deltaTime = 1f / 60f)
    {
        Time.unscaledDeltaTime = deltaTime;
        foreach (var message in new[] { "Update", "LateUpdate" })
        {
            var behaviours = GameObject.all.ToArray().Where(gameObject => gameObject.activeInHierarchy)
                .SelectMany(gameObject => gameObject.Components).OfType<MonoBehaviour>().ToArray();
            foreach (var behaviour in behaviours.Where(behaviour => behaviour))
            {
                behaviour.Send(message);
            }
        }
        Input.pressed.Clear();
    }
}

// Stand-in for the Unity engine (UnityEngine), which no registry serves: the objects, components,
// hierarchy and frame loop that the game's scripts use, and no renderer, speaker or device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>
        /// Only this bool conversion sees destruction here: == is not overloaded, so a destroyed
        /// object still compares unequal to null, while in Unity it compares equal.
        /// </summary>
        public static implicit operator bool(Object obj)
        {
            return obj != null && !obj.destroyed;
        }

        /// <summary>
        /// Copies the whole GameObject; fields that point into it point into the copy, fields that
        /// point outside stay, and every event starts without listeners.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(object)original).gameObject;
            var copies = new Dictionary<Object, Object>();
            GameObject copy = Copy(source, copies);
            copy.name = source.name + "(Clone)";
            copy.transform.parent = null;
            Engine.roots.Add(copy);
            foreach (Component component in copies.Values.OfType<Component>())
            {
                for (Type type = component.GetType(); type != typeof(Object); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object value = field.GetValue(component);
                        if (value is Object obj && copies.TryGetValue(obj, out Object mapped))
                            field.SetValue(component, mapped);
                        else if (value is UnityEventBase)
                            field.SetValue(component, Activator.CreateInstance(value.GetType()));
                    }
                }
            }
            return (T)copies[original];
        }

        static GameObject Copy(GameObject source, Dictionary<Object, Object> copies)
        {
            var copy = (GameObject)source.MemberwiseClone();
            copies[source] = copy;
            copy.components = new List<Component>();
            foreach (Component component in source.components)
            {
                // MemberwiseClone also copies private and non-serialized fields; Unity's
                // Instantiate copies only serialized fields, so the others start at their defaults
                // there.
                var c = (Component)component.MemberwiseClone();
                c.gameObject = copy;
                if (c is MonoBehaviour behaviour) behaviour.started = false;
                copies[component] = c;
                copy.components.Add(c);
            }
            copy.transform = (Transform)copies[source.transform];
            copy.transform.children = new List<Transform>();
            foreach (Transform child in source.transform.children)
            {
                Transform childCopy = Copy(child.gameObject, copies).transform;
                childCopy.parent = copy.transform;
                copy.transform.children.Add(childCopy);
            }
            return copy;
        }

        /// <summary>Takes the GameObject out of its parent and out of the frames.</summary>
        public static void Destroy(Object obj)
        {
            // Given a component, this destroys its whole GameObject, and at once; Unity's Destroy
            // removes only that component, and only after the current frame's update.
            GameObject go = obj as GameObject ?? ((Component)obj).gameObject;
            MarkDestroyed(go);
            go.transform.SetParent(null);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Transform child in go.transform.children) MarkDestroyed(child.gameObject);
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        public Transform transform;
        bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.roots.Add(this);
        }

        public bool activeSelf { get { return active; } }

        public void SetActive(bool value)
        {
            active = value;
        }

        /// <summary>
        /// As Unity's loader does for scene objects, public List fields start empty, not null. A
        /// RectTransform replaces the Transform.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>) && field.GetValue(component) == null)
                    field.SetValue(component, Activator.CreateInstance(field.FieldType));
            }
            if (component is Transform replacing && transform != null)
            {
                Transform old = transform;
                components.Remove(old);
                transform = replacing;
                replacing.parent = old.parent;
                if (old.parent != null) old.parent.children[old.parent.children.IndexOf(old)] = replacing;
                replacing.children = old.children;
                foreach (Transform child in old.children) child.parent = replacing;
            }
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>The object itself, then its active children, depth first.</summary>
        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            foreach (Transform child in transform.children)
            {
                if (found != null) break;
                if (child.gameObject.activeSelf) found = child.gameObject.GetComponentInChildren<T>();
            }
            return found;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        internal void Call(string method)
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
        }
    }

    public class Transform : Component
    {
        /// <summary>
        /// A plain field here, so assigning it does not move the object between children lists,
        /// unlike Unity's parent setter, which reparents.
        /// </summary>
        public Transform parent;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 localEulerAngles;

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>Appends this as the last child of p, keeping the local values.</summary>
        public void SetParent(Transform p)
        {
            // Unity's one-argument SetParent keeps the world position and changes the local
            // values; here the local values stay as they were.
            if (parent != null) parent.children.Remove(this);
            else Engine.roots.Remove(gameObject);
            parent = p;
            if (p != null) p.children.Add(this);
            else if (!gameObject.destroyed) Engine.roots.Add(gameObject);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    /// <summary>
    /// The host's frame loop: one call runs one frame, calling Start once before a behaviour's first
    /// frame and Update every frame, then advancing the tweens.
    /// </summary>
    public static class Engine
    {
        internal static List<GameObject> roots = new List<GameObject>();

        public static void RunFrame()
        {
            foreach (GameObject root in roots.ToArray()) Run(root);
            DG.Tweening.DOTween.Update(Time.deltaTime);
        }

        static void Run(GameObject go)
        {
            if (!go.activeSelf || go.destroyed) return;
            foreach (MonoBehaviour behaviour in go.components.OfType<MonoBehaviour>().ToArray())
            {
                if (!behaviour.enabled) continue;
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    behaviour.Call("Start");
                }
                behaviour.Call("Update");
            }
            foreach (Transform child in go.transform.children.ToArray()) Run(child.gameObject);
        }

        /// <summary>Drops every object and tween, as loading a new scene does.</summary>
        public static void Clear()
        {
            roots.Clear();
            DG.Tweening.DOTween.active.Clear();
        }
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at 1/targetFrameRate, or 1/60 with no target; Unity measures the real time since
        /// the last frame.
        /// </summary>
        public static float deltaTime { get { return 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60); } }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    /// <summary>No touch screen or mouse here.</summary>
    public static class Input
    {
        public static int touchCount { get { return 0; } }

        public static bool GetMouseButton(int button)
        {
            return false;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return false;
        }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>The upper bound is excluded.</summary>
        public static int Range(int min, int max)
        {
            return random.Next(min, max);
        }

        /// <summary>Both bounds are included.</summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * random.Next(16777217) / 16777216f;
        }
    }

    /// <summary>The speaker is not rebuilt: playing prints one line.</summary>
    public class AudioSource : Behaviour
    {
        /// <summary>
        /// Never read here; in Unity, when this is true, the assigned clip starts as the object
        /// awakes.
        /// </summary>
        public bool playOnAwake = true;

        public void Play()
        {
            Console.WriteLine("(sound: " + gameObject.name + ")");
        }
    }

    /// <summary>The particle renderer is not rebuilt.</summary>
    public class ParticleSystem : Component
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }
}

// Stand-in for the Unity engine (UnityEngine), which can't be had here: a plain GameObject /
// Component / Transform hierarchy, Vector3, coroutines run by a frame step that the start command
// drives (EngineLoop.Step), and AssetBundle reading the plug-in's placeholder bundle. No rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public string name { get; set; }

        // As in Unity, a destroyed object counts as null.
        public static implicit operator bool(Object obj) => !(obj is null) && !obj.destroyed;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object obj && this == obj;
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>Copies a GameObject's hierarchy: names, active state, positions and scales.</summary>
        public static GameObject Instantiate(GameObject original)
        {
            var copy = new GameObject(original.name);
            copy.SetActive(original.activeSelf);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localScale = original.transform.localScale;
            foreach (Transform child in original.transform.children)
                Instantiate(child.gameObject).transform.SetParent(copy.transform);
            return copy;
        }

        public static void Destroy(Object obj)
        {
            if (!obj) return;
            obj.destroyed = true;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList()) Destroy(child.gameObject);
                go.transform.SetParent(null);
                foreach (Component component in go.components.ToList()) Destroy(component);
                GameObject.all.Remove(go);
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
                component.Send("OnDestroy");
            }
        }

        /// <summary>This stand-in loads no scenes, so every object already outlives them.</summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            all.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds the component and runs its Awake at once.</summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            component.Send("Awake");
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>Calls the most derived parameterless method of that name, private ones included.</summary>
        internal void Send(string message)
        {
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return;
                }
            }
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        /// <summary>Finds a child by name, or a descendant by an "a/b/c" path; null when any part is missing.</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.FirstOrDefault(child => child.gameObject.name == part);
                if (current == null) return null;
            }
            return current;
        }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>Runs the routine up to its first yield now; EngineLoop.Step advances the rest.</summary>
        public void StartCoroutine(IEnumerator routine) => EngineLoop.Advance(this, routine);
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>The engine's frame loop, driven by the start command instead of the player loop.</summary>
    public static class EngineLoop
    {
        sealed class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public float wait;
        }

        static readonly List<Routine> routines = new List<Routine>();

        internal static void Advance(MonoBehaviour owner, IEnumerator body)
        {
            if (body.MoveNext())
                routines.Add(new Routine { owner = owner, body = body, wait = (body.Current as WaitForSeconds)?.seconds ?? 0f });
        }

        /// <summary>One frame of the given length: Start on components not yet started, then coroutines whose wait is over.</summary>
        public static void Step(float seconds)
        {
            foreach (MonoBehaviour behaviour in GameObject.all.ToList().SelectMany(go => go.GetComponents<MonoBehaviour>()))
            {
                if (behaviour.started) continue;
                behaviour.started = true;
                behaviour.Send("Start");
            }
            foreach (Routine routine in routines.ToList())
            {
                routine.wait -= seconds;
                if (routine.wait > 0f) continue;
                routines.Remove(routine);
                if (routine.owner) Advance(routine.owner, routine.body);
            }
        }
    }

    public static class Resources
    {
        /// <summary>Every GameObject not destroyed, inactive ones and prefabs included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => GameObject.all.OfType<T>().ToArray();
    }

    public class AssetBundle : Object
    {
        readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        /// <summary>Reads a placeholder bundle: one prefab path a line, "parent/child" for a child; '#' starts a comment.</summary>
        public static AssetBundle LoadFromStream(Stream stream)
        {
            if (stream == null) return null;
            var bundle = new AssetBundle();
            using (var reader = new StreamReader(stream))
            {
                for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
                    string[] parts = line.Trim().Split('/');
                    if (!bundle.prefabs.TryGetValue(parts[0], out GameObject root))
                        bundle.prefabs[parts[0]] = root = new GameObject(parts[0]);
                    Transform parent = root.transform;
                    foreach (string part in parts.Skip(1))
                    {
                        Transform child = parent.Find(part);
                        if (child == null)
                        {
                            child = new GameObject(part).transform;
                            child.SetParent(parent);
                        }
                        parent = child;
                    }
                }
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => prefabs.TryGetValue(name, out GameObject prefab) ? prefab as T : null;
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        // Approximate, as Unity's: the squared distance is under 1e-10.
        public static bool operator ==(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
            return dx * dx + dy * dy + dz * dz < 9.99999944E-11f;
        }
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object other) => other is Vector3 v && x == v.x && y == v.y && z == v.z;
        public override int GetHashCode() => (x, y, z).GetHashCode();
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", x, y, z);
    }
}

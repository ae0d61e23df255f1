// Stand-in for the Unity engine (and TextMeshPro's TMP_Text), which cannot be had here: a plain
// replacement with only the members that src/, the example and the tests call, plus Engine, a small
// frame loop of its own that does the engine's part (Start, Update, coroutines).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { HideAndDontSave = 61 }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Object
    {
        internal static readonly List<Object> live = new List<Object>();
        public string name;
        public HideFlags hideFlags;

        public Object()
        {
            live.Add(this);
        }

        public static void Destroy(Object obj)
        {
            // A destroyed GameObject takes its components with it.
            if (obj is GameObject gameObject)
            {
                gameObject.components.ForEach(c => live.Remove(c));
            }
            live.Remove(obj);
        }

        // As in the engine, a destroyed object compares equal to null.
        private static bool Alive(Object obj) => (object)obj != null && live.Contains(obj);
        public static bool operator ==(Object a, Object b) =>
            (object)b == null ? !Alive(a) : (object)a == null ? !Alive(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        /// <summary>
        /// Calls the new component's Awake at once; a behaviour's Start waits for the next frame.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this, name = name };
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Engine.behaviours.Add(behaviour);
                Engine.Call(behaviour, "Awake");
            }
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public static GameObject Find(string name) => live.OfType<GameObject>().FirstOrDefault(o => o.name == name);
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        public Transform parent;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Vector3 position => parent == null ? localPosition : parent.position + localPosition;

        public void SetParent(Transform parent)
        {
            this.parent = parent;
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        /// <summary>
        /// Runs the routine at once up to its first yield; Engine resumes it when its wait is over.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Resume(this, routine);
        }
    }

    public class Camera : Component
    {
        public float nearClipPlane = 0.3f;
        public float fieldOfView = 60;
    }

    public class Material : Object { }

    public class MeshRenderer : Component
    {
        public Material material;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Every live object of the type, in an array of that type.
        /// </summary>
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            Object[] found = Object.live.Where(type.IsInstanceOfType).ToArray();
            Object[] result = (Object[])Array.CreateInstance(type, found.Length);
            found.CopyTo(result, 0);
            return result;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public override string ToString() =>
            "(" + string.Join(", ", new[] { x, y, z }.Select(v => v.ToString(CultureInfo.InvariantCulture))) + ")";

        /// <summary>
        /// Reads the form that ToString writes, e.g. "(0, 0, 0.3)".
        /// </summary>
        public static Vector3 Parse(string text)
        {
            float[] v = text.Trim('(', ')').Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(v[0], v[1], v[2]);
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);
    }

    /// <summary>
    /// The engine's frame loop: each frame calls Start once on every new behaviour, then Update on
    /// each, then resumes the coroutines whose wait is over. Destroyed behaviours get no more calls.
    /// </summary>
    public static class Engine
    {
        private const float FrameSeconds = 0.05f;
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<(MonoBehaviour owner, IEnumerator routine, double due)> waiting =
            new List<(MonoBehaviour, IEnumerator, double)>();
        private static double time;

        /// <summary>
        /// Runs the frames that fill the given seconds of game time.
        /// </summary>
        public static void Run(float seconds)
        {
            for (int frames = (int)Math.Round(seconds / FrameSeconds); frames > 0; frames--)
            {
                time += FrameSeconds;
                foreach (MonoBehaviour behaviour in behaviours.ToArray().Where(b => b != null && !b.started))
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
                foreach (MonoBehaviour behaviour in behaviours.ToArray().Where(b => b != null))
                {
                    Call(behaviour, "Update");
                }
                foreach (var entry in waiting.ToArray().Where(e => e.due <= time + 1e-6))
                {
                    waiting.Remove(entry);
                    if (entry.owner != null)
                    {
                        Resume(entry.owner, entry.routine);
                    }
                }
            }
        }

        /// <summary>
        /// Destroys every object and forgets all behaviours and coroutines, for a new level.
        /// </summary>
        public static void Reset()
        {
            Object.live.Clear();
            behaviours.Clear();
            waiting.Clear();
            time = 0;
        }

        internal static void Resume(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                waiting.Add((owner, routine, time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
            }
        }

        internal static void Call(MonoBehaviour behaviour, string method)
        {
            BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            behaviour.GetType().GetMethod(method, flags)?.Invoke(behaviour, null);
        }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Component
    {
        public string text;
    }
}

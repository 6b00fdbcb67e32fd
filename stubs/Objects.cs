// Stand-in for the Unity engine (UnityEngine), which does not run here: game objects and their
// components, Unity's serialization defaults, coroutines, and the player's frame loop (Player),
// which the host calls in place of the Unity player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; } = string.Empty;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Returns nothing here, whereas Unity's StartCoroutine returns a Coroutine handle that can
        /// be yielded or stopped.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Player.StartCoroutine(routine);
        }
    }

    public class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();

        public GameObject(string name = "GameObject")
        {
            this.name = name;
        }

        /// <summary>
        /// Awake and Start wait here for the next Player.Frame, whereas Unity calls Awake inside
        /// AddComponent on an active object.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            T component = Activator.CreateInstance<T>();
            component.gameObject = this;
            Player.fillDefaults(component, 0);
            components.Add(component);
            Player.added.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return components.Find(c => type.IsAssignableFrom(c.GetType()));
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// The required type is ignored: unlike Unity, adding a component here never adds the
        /// components it requires.
        /// </summary>
        public RequireComponent(Type requiredComponent)
        {
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// The Unity player's part: Frame() runs one frame of every component, in the order they were added.
    /// </summary>
    public static class Player
    {
        public const float frameTime = 0.02f;

        internal static readonly List<Component> added = new List<Component>();
        static readonly List<Component> live = new List<Component>();
        static readonly List<KeyValuePair<IEnumerator, float>> routines = new List<KeyValuePair<IEnumerator, float>>();
        static readonly Dictionary<string, MethodInfo> lifecycle = new Dictionary<string, MethodInfo>();

        public static void Frame()
        {
            List<Component> fresh = new List<Component>(added);
            added.Clear();
            foreach (Component c in fresh)
                fillDefaults(c, 0);
            foreach (Component c in fresh)
                call(c, "Awake");
            foreach (Component c in fresh)
                call(c, "Start");
            live.AddRange(fresh);

            foreach (Component c in live.ToArray())
                call(c, "Update");

            List<KeyValuePair<IEnumerator, float>> due = routines.FindAll(r => r.Value <= Time.time);
            routines.RemoveAll(r => r.Value <= Time.time);
            foreach (KeyValuePair<IEnumerator, float> r in due)
                StartCoroutine(r.Key);

            GUI.drawn.Clear();
            foreach (Component c in live.ToArray())
                call(c, "OnGUI");

            Time.time += frameTime;
            Input.endFrame();
        }

        /// <summary>Drops every game object and the engine's state, as a new run of the player would.</summary>
        public static void Reset()
        {
            added.Clear();
            live.Clear();
            routines.Clear();
            Time.time = 0;
            Input.endFrame();
            GUI.drawn.Clear();
            GUI.color = Color.white;
            Application.quitRequested = false;
            Application.openedURLs.Clear();
            PlayerPrefs.reload();
            Steamworks.SteamUserStats.achievements.Clear();
        }

        internal static void StartCoroutine(IEnumerator routine)
        {
            try
            {
                if (routine.MoveNext())
                {
                    // Any yield other than WaitForSeconds, including a nested coroutine, counts as
                    // a zero-second wait here, unlike Unity, which waits for a nested coroutine to
                    // finish.
                    WaitForSeconds wait = routine.Current as WaitForSeconds;
                    routines.Add(new KeyValuePair<IEnumerator, float>(routine, Time.time + (wait == null ? 0 : wait.seconds)));
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        static void call(Component c, string method)
        {
            Type type = c.GetType();
            string key = type.FullName + "." + method;
            if (!lifecycle.TryGetValue(key, out MethodInfo m))
            {
                for (Type t = type; m == null && t != null; t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                lifecycle[key] = m;
            }
            try
            {
                m?.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        // Unity's serialization: public fields never stay null, down to Unity's depth limit of 10
        internal static void fillDefaults(object target, int depth)
        {
            if (depth > 10)
                return;
            foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (f.IsInitOnly)
                    continue;
                Type t = f.FieldType;
                object value = f.GetValue(target);
                if (value == null)
                {
                    if (t == typeof(string))
                        value = string.Empty;
                    else if (t.IsArray)
                        value = Array.CreateInstance(t.GetElementType(), 0);
                    else if ((t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) || t == typeof(GUIStyle) || serializable(t))
                        value = Activator.CreateInstance(t);
                    else
                        continue;
                    f.SetValue(target, value);
                }
                if (serializable(t))
                    fillDefaults(value, depth + 1);
                else if (value is IList list)
                    foreach (object item in list)
                        if (item != null && serializable(item.GetType()))
                            fillDefaults(item, depth + 1);
            }
        }

        static bool serializable(Type t)
        {
            return t.IsClass && !t.IsGenericType && !t.IsArray && t.IsDefined(typeof(SerializableAttribute), false)
                && !typeof(Object).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null;
        }
    }
}

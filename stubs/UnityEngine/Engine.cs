// Stand-in for the Unity engine's frame loop, time, keyboard, cursor and screen (Time, Input,
// KeyCode, Cursor, Screen). Engine is the stand-in's own: the host runs frames and sends input
// through it.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Return, Escape, Space, BackQuote,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();

        /// <summary>True during the one frame after the host pressed the key.</summary>
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    /// <summary>Stand-in only: runs frames and takes the host's input.</summary>
    public static class Engine
    {
        private static readonly Queue<Event> events = new Queue<Event>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Presses a key: GetKeyDown holds it next frame, and IMGUI gets its KeyDown.</summary>
        public static void Press(KeyCode key)
        {
            Input.pressed.Add(key);
            Send(new Event { type = EventType.KeyDown, keyCode = key });
        }

        /// <summary>Queues a mouse or key event for an extra OnGUI pass in the next frame.</summary>
        public static void Send(Event e) { events.Enqueue(e); }

        /// <summary>One frame: Update, LateUpdate, then an OnGUI pass per queued event and a Repaint pass.</summary>
        public static void Frame()
        {
            Time.unscaledTime += 1f / 60f;
            Input.down.Clear();
            Input.down.UnionWith(Input.pressed);
            Input.pressed.Clear();
            SendAll("Update");
            SendAll("LateUpdate");
            while (events.Count > 0) Pass(events.Dequeue());
            Pass(new Event { type = EventType.Repaint });
        }

        private static void Pass(Event e)
        {
            Event.current = e;
            GUI.BeginPass();
            SendAll("OnGUI");
        }

        private static void SendAll(string message)
        {
            foreach (MonoBehaviour b in Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None))
                if (b && b.enabled && b.gameObject.Live) Send(b, message);
        }

        /// <summary>Calls the component's own method of that name, private ones included.</summary>
        internal static void Send(Component c, string message)
        {
            Type type = c.GetType();
            if (!methods.TryGetValue((type, message), out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[(type, message)] = m;
            }
            try { m?.Invoke(c, null); }
            catch (TargetInvocationException e) { Console.WriteLine("[Exception] " + c.GetType().Name + "." + message + ": " + e.InnerException); }
        }
    }
}

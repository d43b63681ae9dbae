// Stand-in for UnityEngine (the Unity engine): the frame loop, coroutines, Time, Input and Random.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    // Host API: one call runs one frame of every live behaviour and coroutine.
    public static class Frame
    {
        /// <summary>
        /// Time moves only when the host calls Frame.Run, by a fixed 1/30 s step by default. Time,
        /// Input, delayed destruction and coroutines therefore advance once per call rather than
        /// with the clock as in Unity.
        /// </summary>
        public static int Count;
        public static void Run(float deltaTime = 1f / 30f)
        {
            Count++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime; Time.unscaledTime += deltaTime;
            Input.BeginFrame();
            var due = Object.Delayed.FindAll(d => d.at <= Time.time);
            Object.Delayed.RemoveAll(d => d.at <= Time.time);
            foreach (var d in due) Object.DestroyImmediate(d.obj);

            var list = new List<MonoBehaviour>();
            foreach (var g in GameObject.Walk(false))
                foreach (var c in g.comps) if (c is MonoBehaviour mb && !mb.destroyed && mb.awoken) list.Add(mb);
            foreach (var mb in list) if (Live(mb) && !mb.started) { mb.started = true; Messages.Call(mb, "Start"); }
            foreach (var mb in list) if (Live(mb) && mb.started) Messages.Call(mb, "Update");
            foreach (var mb in list) if (Live(mb) && mb.started) Messages.Call(mb, "LateUpdate");
            GUI.BeginPass();
            foreach (var mb in list) if (Live(mb) && mb.started && Messages.Has(mb, "OnGUI")) { GUI.ResetState(); Messages.Call(mb, "OnGUI"); }
            GUI.EndPass();
            // Coroutines step here after LateUpdate and OnGUI, whereas Unity resumes them between
            // Update and LateUpdate.
            Coroutine.StepAll();
        }
        static bool Live(MonoBehaviour mb) => !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy;
    }

    public sealed class WaitForSeconds { internal float seconds; public WaitForSeconds(float seconds) => this.seconds = seconds; }

    public sealed class Coroutine
    {
        static readonly List<Coroutine> all = new();
        readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        internal bool done;
        Coroutine wait;
        float until;
        int lastFrame = -1;

        Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

        // Like Unity, the routine runs at once up to its first yield.
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            c.Step();
            if (!c.done) all.Add(c);
            return c;
        }

        void Step()
        {
            lastFrame = Frame.Count; wait = null;
            bool more;
            try { more = routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more) { done = true; return; }
            switch (routine.Current)
            {
                case WaitForSeconds w: until = Time.time + w.seconds; break;
                case Coroutine child: wait = child; break;
                case IEnumerator e: wait = Start(owner, e); break;
            }
        }

        internal static void StepAll()
        {
            // Repeats so that a parent waiting on a child that ended in this pass resumes in the same frame.
            for (bool again = true; again;)
            {
                again = false;
                foreach (var c in all.ToArray())
                {
                    if (c.done) continue;
                    if (Object.Dead(c.owner) || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
                    if (c.lastFrame == Frame.Count || Time.time < c.until) continue;
                    if (c.wait != null && !c.wait.done) continue;
                    c.Step(); again = true;
                }
            }
            all.RemoveAll(c => c.done);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = 1f / 30f;
        public static float unscaledTime { get; internal set; }
        /// <summary>
        /// Derived from the float time, so it has only float precision, unlike Unity, which keeps a
        /// separate double.
        /// </summary>
        public static double timeAsDouble => time;
    }

    public static class Input
    {
        static HashSet<KeyCode> next = new(), held = new(), down = new(), up = new();
        // Host API: the keys are held for the next frame (GetKeyDown true in it), released after it.
        public static void Press(params KeyCode[] keys) { foreach (var k in keys) next.Add(k); }
        internal static void BeginFrame()
        {
            up = new HashSet<KeyCode>(held); up.ExceptWith(next);
            held = next; down = new HashSet<KeyCode>(next); next = new HashSet<KeyCode>();
        }
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
        public static Vector3 mousePosition { get; set; } = new Vector3(960f, 540f, 0f);
    }

    public static class Random
    {
        static System.Random rng = new();
        public static void InitState(int seed) => rng = new System.Random(seed);
        public static float value => rng.Next(16777217) / 16777216f;
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
        public static int Range(int minInclusive, int maxExclusive) =>
            minInclusive < maxExclusive ? rng.Next(minInclusive, maxExclusive) : minInclusive == maxExclusive ? minInclusive : rng.Next(maxExclusive + 1, minInclusive + 1);
        public static Vector2 insideUnitCircle { get { Vector2 v; do v = new Vector2(Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f); return v; } }
        public static Vector3 insideUnitSphere { get { Vector3 v; do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f); return v; } }
    }
}

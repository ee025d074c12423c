// Stands in for the engine's player loop: Step() runs one frame of every live behaviour's messages, physics,
// coroutines, deferred destruction and a pending scene load. A frame lasts Time.fixedDeltaTime of real time, so at
// timeScale 1 it holds one fixed step; at a smaller timeScale the fixed steps come as often as game time allows.
// The host and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class GameLoop
    {
        internal enum Phase
        {
            Idle,
            Fixed,
            Start,
            Update,
            Coroutines,
            LateUpdate,
            EndOfFrame
        }

        private struct PendingDestroy
        {
            public Object target;
            public double due;
        }

        public static readonly List<Exception> Exceptions = new List<Exception>();
        public static bool Stopped { get; internal set; }

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<PendingDestroy> Destroys = new List<PendingDestroy>();
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> Methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        internal static Phase phase;
        private static double _fixedDue;

        public static void Step()
        {
            if (Stopped)
            {
                return;
            }
            Time.BeginFrame();
            Input.BeginFrame();
            // Start comes before a new behaviour's first FixedUpdate and before its first Update.
            StartNew();
            _fixedDue += Time.deltaTime;
            while (_fixedDue >= Time.fixedDeltaTime - 1e-6)
            {
                _fixedDue -= Time.fixedDeltaTime;
                phase = Phase.Fixed;
                Send("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                ResumeCoroutines();
            }
            StartNew();
            phase = Phase.Update;
            Send("Update");
            phase = Phase.Coroutines;
            ResumeCoroutines();
            Animation.SampleAll();
            phase = Phase.LateUpdate;
            Send("LateUpdate");
            phase = Phase.EndOfFrame;
            ResumeCoroutines();
            foreach (PendingDestroy d in Destroys.ToArray())
            {
                if (d.due <= Time.timeDouble + 1e-6)
                {
                    Destroys.Remove(d);
                    if (d.target)
                    {
                        d.target.DestroyNow();
                    }
                }
            }
            phase = Phase.Idle;
            SceneManager.ApplyPendingLoad();
        }

        private static void StartNew()
        {
            phase = Phase.Start;
            foreach (MonoBehaviour b in Behaviours.ToArray())
            {
                if (b.isOn && !b.started && !b.destroyed)
                {
                    b.started = true;
                    Call(b, "Start", null, false);
                }
            }
        }

        public static void Run(float seconds)
        {
            double end = Time.unscaledTimeDouble + seconds - Time.fixedDeltaTime * 0.5;
            while (!Stopped && Time.unscaledTimeDouble < end)
            {
                Step();
            }
        }

        public static void Reset()
        {
            // What an OnDestroy creates while the scene is torn down goes too.
            for (int i = 0; i < 5 && Objects.Count > 0; i++)
            {
                DestroyScene(true);
            }
            Objects.Clear();
            Behaviours.Clear();
            Coroutines.Clear();
            Destroys.Clear();
            Animation.Registry.Clear();
            Exceptions.Clear();
            Stopped = false;
            phase = Phase.Idle;
            _fixedDue = 0;
            Time.Reset();
            Input.Reset();
            Physics.Reset();
            SceneManager.Reset();
            Resources.Reset();
            PlayerPrefs.Reload();
            Random.InitState(0);
        }

        // Destroys the root objects (and so their children), but those kept by DontDestroyOnLoad unless all.
        internal static void DestroyScene(bool all)
        {
            foreach (GameObject go in Objects.ToArray())
            {
                if (go.transform.parent == null && (all || !go.dontDestroy))
                {
                    go.DestroyNow();
                }
            }
        }

        internal static void ScheduleDestroy(Object target, double due)
        {
            Destroys.Add(new PendingDestroy { target = target, due = due });
        }

        private static void Send(string message)
        {
            foreach (MonoBehaviour b in Behaviours.ToArray())
            {
                if (b.isOn && b.started && !b.destroyed)
                {
                    Call(b, message, null, false);
                }
            }
        }

        private static void ResumeCoroutines()
        {
            foreach (Coroutine c in Coroutines.ToArray())
            {
                if (!c.done && c.Ready(phase))
                {
                    c.Advance();
                }
            }
        }

        internal static void Report(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        // Sends a message by name to a behaviour: true when it has such a method.
        internal static bool Call(MonoBehaviour target, string name, object arg, bool withArg)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null || (!withArg && m.GetParameters().Length > 0))
            {
                return false;
            }
            object[] args = m.GetParameters().Length == 0 ? null : new[] { withArg ? arg : null };
            try
            {
                IEnumerator routine = m.Invoke(target, args) as IEnumerator;
                if (routine != null)
                {
                    target.StartCoroutine(routine);
                }
            }
            catch (Exception e)
            {
                Report(e);
            }
            return true;
        }

        private static MethodInfo Find(Type type, string name)
        {
            Dictionary<string, MethodInfo> table;
            if (!Methods.TryGetValue(type, out table))
            {
                table = new Dictionary<string, MethodInfo>();
                Methods[type] = table;
            }
            MethodInfo found;
            if (table.TryGetValue(name, out found))
            {
                return found;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters
                        && (found == null || m.GetParameters().Length == 0))
                    {
                        found = m;
                    }
                }
            }
            table[name] = found;
            return found;
        }
    }
}

// Stands in for Steamworks.NET's SteamAPI: an in-process Steam client that is always up and queues its callbacks.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        internal static bool Initialized;
        internal static readonly List<object> Callbacks = new List<object>();
        internal static readonly List<ICallResult> CallResults = new List<ICallResult>();
        private static readonly Queue<Action> Pending = new Queue<Action>();
        private static readonly List<KeyValuePair<ulong, object>> CompletedCalls = new List<KeyValuePair<ulong, object>>();
        private static ulong _lastCall;

        public static bool Init()
        {
            Initialized = true;
            return true;
        }

        public static void Shutdown()
        {
            Initialized = false;
            Pending.Clear();
            CompletedCalls.Clear();
            Callbacks.Clear();
            CallResults.Clear();
            SteamUser.EndAllSessions();
        }

        public static void RunCallbacks()
        {
            for (int n = Pending.Count; n > 0; n--)
            {
                Pending.Dequeue()();
            }
            KeyValuePair<ulong, object>[] completed = CompletedCalls.ToArray();
            CompletedCalls.Clear();
            foreach (KeyValuePair<ulong, object> call in completed)
            {
                foreach (ICallResult result in CallResults.ToArray())
                {
                    result.Complete(call.Key, call.Value);
                }
            }
        }

        internal static void Post<T>(T value) where T : struct
        {
            Pending.Enqueue(() =>
            {
                foreach (object callback in Callbacks.ToArray())
                {
                    Callback<T> typed = callback as Callback<T>;
                    if (typed != null)
                    {
                        typed.Invoke(value);
                    }
                }
            });
        }

        internal static SteamAPICall_t Call<T>(T result) where T : struct
        {
            SteamAPICall_t call = new SteamAPICall_t(++_lastCall);
            CompletedCalls.Add(new KeyValuePair<ulong, object>(call.m_SteamAPICall, result));
            return call;
        }
    }

    internal interface ICallResult
    {
        void Complete(ulong call, object result);
    }

    public sealed class Callback<T> where T : struct
    {
        private readonly Action<T> _func;

        private Callback(Action<T> func)
        {
            _func = func;
        }

        public static Callback<T> Create(Action<T> func)
        {
            Callback<T> callback = new Callback<T>(func);
            SteamAPI.Callbacks.Add(callback);
            return callback;
        }

        internal void Invoke(T value)
        {
            _func(value);
        }
    }

    public sealed class CallResult<T> : ICallResult where T : struct
    {
        private Action<T, bool> _func;
        private ulong _call;

        public static CallResult<T> Create(Action<T, bool> func = null)
        {
            return new CallResult<T> { _func = func };
        }

        public void Set(SteamAPICall_t hAPICall, Action<T, bool> func = null)
        {
            if (func != null)
            {
                _func = func;
            }
            _call = hAPICall.m_SteamAPICall;
            if (!SteamAPI.CallResults.Contains(this))
            {
                SteamAPI.CallResults.Add(this);
            }
        }

        void ICallResult.Complete(ulong call, object result)
        {
            if (call == 0 || call != _call || !(result is T))
            {
                return;
            }
            _call = 0;
            SteamAPI.CallResults.Remove(this);
            if (_func != null)
            {
                _func((T)result, false);
            }
        }
    }
}

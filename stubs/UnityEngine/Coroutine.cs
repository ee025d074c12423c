// Stands in for UnityEngine's coroutine types: YieldInstruction, Coroutine, WaitForSeconds, WaitForSecondsRealtime,
// WaitForFixedUpdate, WaitForEndOfFrame, CustomYieldInstruction and AsyncOperation.
// A coroutine is an IEnumerator stepped by the GameLoop; a yielded IEnumerator runs nested inside it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _wait;
        private int _yieldFrame;
        private GameLoop.Phase _yieldPhase;
        private double _until;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            _stack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
            owner.coroutines.Remove(this);
            GameLoop.Coroutines.Remove(this);
        }

        internal bool Ready(GameLoop.Phase phase)
        {
            bool later = Time.frameCount > _yieldFrame;
            if (_wait is WaitForFixedUpdate)
            {
                return phase == GameLoop.Phase.Fixed && (later || _yieldPhase < GameLoop.Phase.Fixed);
            }
            if (_wait is WaitForEndOfFrame)
            {
                return phase == GameLoop.Phase.EndOfFrame && (later || _yieldPhase < GameLoop.Phase.EndOfFrame);
            }
            if (phase != GameLoop.Phase.Coroutines)
            {
                return false;
            }
            if (_wait is WaitForSeconds)
            {
                return later && Time.timeDouble + 1e-6 >= _until;
            }
            if (_wait is Coroutine)
            {
                return ((Coroutine)_wait).done;
            }
            if (_wait is AsyncOperation)
            {
                return ((AsyncOperation)_wait).isDone;
            }
            return later;
        }

        internal void Advance()
        {
            while (!done && _stack.Count > 0)
            {
                IEnumerator top = _stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    GameLoop.Report(e);
                    Stop();
                    return;
                }
                if (done)
                {
                    return;
                }
                if (!more)
                {
                    _stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator)
                {
                    _stack.Push((IEnumerator)y);
                    continue;
                }
                _wait = y;
                _yieldFrame = Time.frameCount;
                _yieldPhase = GameLoop.phase;
                if (y is WaitForSeconds)
                {
                    _until = Time.timeDouble + ((WaitForSeconds)y).seconds;
                }
                return;
            }
            if (!done)
            {
                Stop();
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly double _until;

        public WaitForSecondsRealtime(float time)
        {
            _until = Time.unscaledTimeDouble + time;
        }

        public override bool keepWaiting
        {
            get { return Time.unscaledTimeDouble < _until; }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}

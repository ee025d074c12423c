/*
 * Keeps the buffs on one entity, each with a stack count and remaining time. Add creates or
 * refreshes an entry and calls Initialize only the first time. Tick applies every buff and, when
 * it expires or asks to go, calls Deinitialize and drops it.
 */
using System;
using System.Collections.Generic;

namespace Assets.Code.GameLogic.Things.Buffs
{
    public class BuffStack
    {
        public class BuffApply
        {
            public float TimeLeft;
            public float Duration;
            public int Stack;
            public ABuff Buff;
        }
        
        private LivingEntity e;
        /// <summary>
        /// Keyed by the buff's runtime type, so another instance of the same class merges into the
        /// existing entry.
        /// </summary>
        private Dictionary<Type, BuffApply> _buffs = new Dictionary<Type, BuffApply>();
        private Queue<Type> _toRemove = new Queue<Type>();

        public BuffStack(LivingEntity e)
        {
            this.e = e;
        }

        public void Tick(float timeDelta)
        {
            foreach (var key in _buffs)
            {
                // Buffs without time never count down and leave only through NeedsToBeRemoved;
                // Apply still runs on the tick an entry expires.
                if (key.Value.Buff.HasTime)
                    key.Value.TimeLeft -= timeDelta;
                key.Value.Buff.Apply(e, key.Value.Stack, timeDelta);
                if (key.Value.TimeLeft < 0 || key.Value.Buff.NeedsToBeRemoved(e))
                {
                    key.Value.Buff.Deinitialize(e);
                    _toRemove.Enqueue(key.Key);
                }
            }
            // Removal waits until the loop ends because changing a Dictionary while enumerating it
            // throws.
            while (_toRemove.Count > 0)
            {
                _buffs.Remove(_toRemove.Dequeue());
            }
        }

        public void Add(ABuff b, float time = -1)
        {
            var type = b.GetType();
            if (_buffs.ContainsKey(type))
            {
                var apply = _buffs[type];
                if (b.CanStack)
                    apply.Stack++;
                // Re-adding resets the timer but keeps the stored Duration and the first instance;
                // a negative time means the buff's own Duration.
                apply.TimeLeft = time<0?b.Duration:time;
            }
            else
            {
                _buffs.Add(type, new BuffApply()
                {
                    Stack = 1,
                    Duration = time<0?b.Duration:time,
                    TimeLeft = time<0?b.Duration:time,
                    Buff = b
                });
                b.Initialize(e);
            }
            if (e.OnBuffAdded != null) e.OnBuffAdded.Invoke(b);
        }

        public Dictionary<Type, BuffApply> GetBuffs()
        {
            return _buffs;
        }

        public bool Contains(Type type)
        {
            return _buffs.ContainsKey(type);
        }
    }
}

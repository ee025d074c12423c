// Stands in for UnityEngine.MonoBehaviour: a scripted behaviour. Its messages (Awake, OnEnable, Start, Update, ...)
// are found by name and sent by the GameLoop; it runs coroutines.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool isOn;
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal override void Refresh()
        {
            if (go == null || !go.live || destroyed)
            {
                return;
            }
            bool active = go.activeInHierarchy;
            if (active && !awoken)
            {
                awoken = true;
                GameLoop.Behaviours.Add(this);
                GameLoop.Call(this, "Awake", null, false);
                if (destroyed)
                {
                    return;
                }
            }
            bool on = go.activeInHierarchy && enabled;
            if (on != isOn)
            {
                isOn = on;
                GameLoop.Call(this, on ? "OnEnable" : "OnDisable", null, false);
            }
            if (!go.activeInHierarchy)
            {
                StopAllCoroutines();
            }
        }

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            if (isOn)
            {
                isOn = false;
                GameLoop.Call(this, "OnDisable", null, false);
            }
            if (awoken)
            {
                GameLoop.Call(this, "OnDestroy", null, false);
            }
            StopAllCoroutines();
            GameLoop.Behaviours.Remove(this);
            base.DestroyNow();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (go == null || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine);
            coroutines.Add(c);
            GameLoop.Coroutines.Add(c);
            c.Advance();
            return c;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Coroutine c = coroutines.Find(x => x.root == routine);
            if (c != null)
            {
                c.Stop();
            }
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this)
            {
                routine.Stop();
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                c.Stop();
            }
        }
    }
}

// Stands in for UnityEngine.GameObject and SendMessageOptions: a named object in the scene holding a Transform and
// components; activation sends Awake/OnEnable/OnDisable to its behaviours; messages are sent by name.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private readonly Transform _transform;
        private bool _activeSelf = true;
        internal bool live;
        internal bool dontDestroy;
        // The Resources path of the prefab this object was loaded or cloned from (a network spawn names it).
        internal string prefabPath;

        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool live)
        {
            this.name = name;
            _transform = new Transform();
            _transform.go = this;
            components.Add(_transform);
            if (live)
            {
                MakeLive();
            }
        }

        internal void MakeLive()
        {
            live = true;
            GameLoop.Objects.Add(this);
        }

        public Transform transform
        {
            get { return _transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get { return live && !destroyed && ActiveChain; }
        }

        internal bool ActiveChain
        {
            get { return _activeSelf && (_transform.parent == null || _transform.parent.gameObject.ActiveChain); }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            _activeSelf = value;
            RefreshTree();
        }

        internal void RefreshTree()
        {
            if (!live || destroyed)
            {
                return;
            }
            foreach (Component c in components.ToArray())
            {
                c.Refresh();
            }
            foreach (Transform child in _transform.children.ToArray())
            {
                child.gameObject.RefreshTree();
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (needed != null && GetComponent(needed) == null)
                    {
                        AddComponent(needed);
                    }
                }
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            if (c is MonoBehaviour)
            {
                FillSerialized(c);
            }
            c.go = this;
            components.Add(c);
            c.Refresh();
            return c;
        }

        // Unity's serializer leaves no serialized string, array or list of a script null.
        private static void FillSerialized(Component c)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) || f.GetValue(c) != null)
                    {
                        continue;
                    }
                    Type ft = f.FieldType;
                    if (ft == typeof(string))
                    {
                        f.SetValue(c, string.Empty);
                    }
                    else if (ft.IsArray && ft.GetArrayRank() == 1)
                    {
                        f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    }
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        f.SetValue(c, Activator.CreateInstance(ft));
                    }
                }
            }
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T)
                {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            Collect(result);
            return result.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            CollectInChildren(result, includeInactive);
            return result.ToArray();
        }

        private void CollectInChildren<T>(List<T> result, bool includeInactive)
        {
            if (!includeInactive && !ActiveChain)
            {
                return;
            }
            Collect(result);
            foreach (Transform child in _transform.children)
            {
                child.gameObject.CollectInChildren(result, includeInactive);
            }
        }

        private void Collect<T>(List<T> result)
        {
            foreach (Component c in components)
            {
                if (c is T)
                {
                    result.Add((T)(object)c);
                }
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = _transform; t != null; t = t.parent)
            {
                T found = t.gameObject.ActiveChain ? t.gameObject.GetComponent<T>() : default(T);
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        public static GameObject Find(string name)
        {
            string[] path = name.TrimStart('/').Split('/');
            foreach (GameObject go in GameLoop.Objects)
            {
                Transform t = go.transform;
                bool match = go.activeInHierarchy;
                for (int i = path.Length - 1; i >= 0 && match; i--, t = t.parent)
                {
                    match = t != null && t.name == path[i];
                }
                if (match && (name[0] != '/' || t == null))
                {
                    return go;
                }
            }
            return null;
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        private bool Deliver(string methodName, object value)
        {
            bool any = false;
            foreach (Component c in components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b != null && !b.destroyed && GameLoop.Call(b, methodName, value, true))
                {
                    any = true;
                }
            }
            return any;
        }

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            foreach (Transform child in _transform.children.ToArray())
            {
                child.gameObject.DestroyNow();
            }
            for (int i = components.Count - 1; i >= 0; i--)
            {
                if (i < components.Count && !(components[i] is Transform))
                {
                    components[i].DestroyNow();
                }
            }
            if (_transform.parent != null)
            {
                _transform.parent.children.Remove(_transform);
            }
            GameLoop.Objects.Remove(this);
            destroyed = true;
            _transform.destroyed = true;
        }
    }
}

/*
 * Keeps one live component of type T for each T: Instance creates it from the Resources prefab
 * named "#" plus the type name when none is registered, and in play mode Awake makes the newest
 * copy the registered one and keeps it across scene loads.
 */
using System;
using UnityEngine;
using Object = System.Object;

namespace Assets.Code.Generic
{
    [ExecuteInEditMode]
    public class Monosingleton<T> : Singleton where T : Singleton
    {
        protected static T _instance;

        public static T Instance
        {
            get
            {
                if (!Exists) Create();

                return _instance;
            }
        }

        public static void Create()
        {
            if (_instance == null)
                _instance = ((GameObject)Instantiate(Resources.Load("#" + typeof(T).Name))).GetComponent<T>();

            _instance.name = _instance.name.Replace("(Clone)", string.Empty);
        }

        public static bool Exists => _instance != null;

        private void OnEnable()
        {
            name = "#" + typeof(T).Name;
        }

        virtual protected void Awake()
        {
            if (Application.isPlaying)
            {
                // When a second copy wakes, it destroys the earlier registered one, so the latest
                // copy to wake always wins.
                if (_instance != this && _instance != null) Destroy(_instance.gameObject);
                _instance = this as T;

                DontDestroyOnLoad(gameObject);
            }
        }

        virtual protected void OnDestroy()
        {
            if (_instance == this)
                _instance = null;
        }
    }

    public class Singleton : MonoBehaviour
    {
    }
}

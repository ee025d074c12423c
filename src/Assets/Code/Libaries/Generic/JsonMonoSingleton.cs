/*
 * Combines the same lazy, prefab-based singleton with four settings tables keyed by enum members
 * (bool, string, int, float), saved to a JSON file under Settings/ named after T. In play mode,
 * Awake registers the instance and loads the file; if the file is missing, it creates an empty one
 * and calls SetDefaults first. Callers read and write through the four indexers, and each setter
 * raises its static change event. When the registered instance is destroyed, it writes the tables
 * back. Loading parses the text into _J, and then CacheFromJSON fills each table for every enum
 * member.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Code.Generic;
using UnityEngine;

namespace Assets.Code.Libaries.Generic
{
    public class JsonMonoSingleton<T, BOOLS, STRINGS, INTS, FLOATS> : Singleton where T : Singleton
    {
        /// <summary>
        /// This is a relative path, so it resolves against the process working directory, and
        /// File.Create and WriteAllText throw if the folder does not exist.
        /// </summary>
        private const string Path = "Settings/";
        protected static T _instance;
        private Dictionary<BOOLS, bool> _bools = new Dictionary<BOOLS, bool>();
        private Dictionary<STRINGS, string> _strings = new Dictionary<STRINGS, string>();
        private Dictionary<INTS, int> _ints = new Dictionary<INTS, int>();
        private Dictionary<FLOATS, float> _floats = new Dictionary<FLOATS, float>();
        /// <summary>
        /// These events are static, so every instance of this closed generic type shares their
        /// handlers. They fire only from the indexer setters, never while loading.
        /// </summary>
        public static event Action<BOOLS, bool> OnChangeB;
        public static event Action<STRINGS, string> OnChangeS;
        public static event Action<INTS, int> OnChangeI;
        public static event Action<FLOATS, float> OnChangeF;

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

            // Unity adds "(Clone)" to instantiated objects; removing it leaves the "#" name that
            // OnEnable sets.
            _instance.name = _instance.name.Replace("(Clone)", string.Empty);
        }

        public static bool Exists => _instance != null;

        private void OnEnable()
        {
            name = "#" + typeof(T).Name;
        }

        private void Awake()
        {
            if (Application.isPlaying)
            {
                if (_instance != this && _instance != null) Destroy(_instance.gameObject);
                _instance = this as T;

                DontDestroyOnLoad(gameObject);
                // Loading runs only in play mode, so in edit mode the tables stay empty and every
                // getter throws.
                LoadFromFile();
            }
        }

        protected virtual void Start()
        {
        }

        private void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
                // Destroy is deferred, so when a newer copy replaces this one in Awake, it is
                // already unregistered by the time its OnDestroy runs and it does not save.
                SaveToFile();
            }
        }

        private void LoadFromFile()
        {
            if (!File.Exists(Path + typeof(T).Name + ".json"))
            {
                // Dispose closes the new file's handle so that ReadAllText can open it.
                File.Create(Path + typeof(T).Name + ".json").Dispose();
                // This runs before the tables are cached. If SetDefaults sets a key through an
                // indexer, the later Add for that key throws, the exception is logged, and the
                // default is kept.
                SetDefaults();
            }

            Deserialize(File.ReadAllText(Path + typeof(T).Name + ".json"));
        }

        /// <summary>
        /// This JSON tree is replaced by Deserialize and Serialize, and _privateJSONGet adds
        /// default fields to it for missing keys.
        /// </summary>
        private JSONObject _J;

        public void Deserialize(string json)
        {
            _J = new JSONObject(json);
            CacheFromJSON();
        }

        public void SaveToFile()
        {
            File.WriteAllText(Path + typeof(T).Name + ".json", Serialize());
        }

        public string Serialize()
        {
            _J = new JSONObject();
            AddToJSON();
            return _J.Print(true);
        }
        
        /// <summary>
        /// The getter throws KeyNotFoundException for a member that was never cached. The setter
        /// adds or overwrites the value and then notifies OnChangeB; the other three indexers work
        /// the same way.
        /// </summary>
        public bool this[BOOLS b]
        {
            get
            {
                return _bools[b];
            }
            set
            {
                _bools[b] = value;
                
                if (OnChangeB != null)
                    OnChangeB(b, value);
            }
        }

        public string this[STRINGS b]
        {
            get
            { 
                return _strings[b];
            }
            set
            {
                _strings[b] = value;
                
                if (OnChangeS != null)
                    OnChangeS(b, value);
            }
        }
        
        public int this[INTS b]
        {
            get
            { 
                return _ints[b];
            }
            set
            {
                _ints[b] = value;
                
                if (OnChangeI != null)
                    OnChangeI(b, value);
            }
        }
        
        public float this[FLOATS b]
        {
            get
            { 
                return _floats[b];
            }
            set
            {
                _floats[b] = value;
                
                if (OnChangeF != null)
                    OnChangeF(b, value);
            }
        }
                
        /// <summary>
        /// Subclasses override this to fill the tables through the indexers, which happens only
        /// when no settings file exists.
        /// </summary>
        protected virtual void SetDefaults() { }
        
        private bool _privateJSONGet(BOOLS e)
        {
            // A missing key is first written into _J with false and then read back, so every
            // member gets a value. The other overloads do the same with an empty string, 0 and 0f.
            if (!_J.HasField(e.ToString()))
                _J.AddField(e.ToString(), false);

            return _J.GetField(e.ToString()).b;

        }

        private string _privateJSONGet(STRINGS e)
        {
            if (!_J.HasField(e.ToString()))
                _J.AddField(e.ToString(), string.Empty);

            return _J.GetField(e.ToString()).str;

        }

        private int _privateJSONGet(INTS e)
        {
            if (!_J.HasField(e.ToString()))
                _J.AddField(e.ToString(), 0);

            return (int)_J.GetField(e.ToString()).i;

        }
        private float _privateJSONGet(FLOATS e)
        {
            if (!_J.HasField(e.ToString()))
                _J.AddField(e.ToString(), 0.0f);

            return _J.GetField(e.ToString()).f;

        }

        private void CacheFromJSON()
        {
            // Enum.GetValues runs outside the try and throws if a type argument is not an enum.
            // Each Add is guarded separately, so one failing member is logged and the rest still
            // load. Because Add is used, calling Deserialize a second time leaves values that are
            // already cached unchanged.
            foreach (BOOLS user in Enum.GetValues(typeof(BOOLS)).Cast<BOOLS>())
            {
                try
                {
                    _bools.Add(user, _privateJSONGet(user));
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }
            }
            
            foreach (STRINGS user in Enum.GetValues(typeof(STRINGS)).Cast<STRINGS>())
            {
                try
                {
                    _strings.Add(user, _privateJSONGet(user));
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }
            }
            
            foreach (FLOATS user in Enum.GetValues(typeof(FLOATS)).Cast<FLOATS>())
            {
                try
                {
                    _floats.Add(user, _privateJSONGet(user));
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }
            }
            
            foreach (INTS user in Enum.GetValues(typeof(INTS)).Cast<INTS>())
            {
                try
                {
                    _ints.Add(user, _privateJSONGet(user));
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }
            }
        }
        
        /// <summary>
        /// If a member is missing from its table, the lookup throws. The error is logged and that
        /// field is left out of the saved JSON.
        /// </summary>
        private void AddToJSON()
        {
            foreach (BOOLS user in Enum.GetValues(typeof(BOOLS)).Cast<BOOLS>())
            {
                try
                {
                    _J.AddField(user.ToString(), _bools[user]);
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }
            }
            
            foreach (STRINGS user in Enum.GetValues(typeof(STRINGS)).Cast<STRINGS>())
            {
                try
                {
                    _J.AddField(user.ToString(), _strings[user]);
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }
            }
            
            foreach (FLOATS user in Enum.GetValues(typeof(FLOATS)).Cast<FLOATS>())
            {
                try
                {
                    _J.AddField(user.ToString(), _floats[user]);
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }
            }
            
            foreach (INTS user in Enum.GetValues(typeof(INTS)).Cast<INTS>())
            {
                try
                {
                    _J.AddField(user.ToString(), _ints[user]);
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }
            }
        }
    }
}

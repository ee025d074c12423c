// Stands in for UnityEngine.Material, MaterialPropertyBlock, Shader, Texture, Texture2D, Sprite, Mesh and the
// render-texture enums: placeholders that hold the values the game sets and reads back; nothing is drawn. A material
// has a property once set, or when its shader declares it (prefab JSON "properties": a list of names; "values": the
// float defaults of the first ones, in order).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        [SerializeField] private string[] properties = new string[0];
        [SerializeField] private float[] values = new float[0];

        public Shader shader;

        public Material()
        {
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            properties = source.properties;
            values = source.values;
            foreach (var pair in source._values)
            {
                _values[pair.Key] = pair.Value;
            }
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public bool HasProperty(string name)
        {
            return _values.ContainsKey(name) || System.Array.IndexOf(properties, name) >= 0;
        }

        public void SetColor(string name, Color value)
        {
            _values[name] = value;
        }

        public Color GetColor(string name)
        {
            return Get<Color>(name);
        }

        public void SetFloat(string name, float value)
        {
            _values[name] = value;
        }

        public float GetFloat(string name)
        {
            int i = System.Array.IndexOf(properties, name);
            return !_values.ContainsKey(name) && i >= 0 && i < values.Length ? values[i] : Get<float>(name);
        }

        public void SetTexture(string name, Texture value)
        {
            _values[name] = value;
        }

        public Texture GetTexture(string name)
        {
            return Get<Texture>(name);
        }

        public Vector4 GetVector(string name)
        {
            return Get<Vector4>(name);
        }

        private T Get<T>(string name)
        {
            object value;
            return _values.TryGetValue(name, out value) && value is T ? (T)value : default(T);
        }
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void SetColor(string name, Color value)
        {
            Values[name] = value;
        }

        public void SetFloat(string name, float value)
        {
            Values[name] = value;
        }

        public void SetVector(string name, Vector4 value)
        {
            Values[name] = value;
        }

        public float GetFloat(string name)
        {
            object v;
            return Values.TryGetValue(name, out v) && v is float ? (float)v : 0f;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();

        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        public static int PropertyToID(string name)
        {
            int id;
            if (!_ids.TryGetValue(name, out id))
            {
                id = _ids.Count + 1;
                _ids[name] = id;
            }
            return id;
        }
    }

    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class Texture2D : Texture
    {
        internal byte[] Data;

        public Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public bool LoadImage(byte[] data)
        {
            Data = data;
            return data != null && data.Length > 0;
        }
    }

    public class Sprite : Object
    {
    }

    public class Mesh : Object
    {
        public int blendShapeCount;
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        RFloat = 14,
        RHalf = 15
    }

    public enum RenderTextureReadWrite
    {
        Default,
        Linear,
        sRGB
    }
}

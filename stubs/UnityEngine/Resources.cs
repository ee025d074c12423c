// Stands in for UnityEngine.Resources: loads <AppContext.BaseDirectory>/Assets/Resources/<path>.json (names compared
// without case, as Unity does). A prefab file is a GameObject tree with components by full type name and their fields
// by name; it is kept as a template outside the scene (Instantiate gives a live copy). An {"asset": type} file is a
// non-GameObject asset. Art named by a string is a blank placeholder asset of the field's type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        private static Dictionary<string, string> _files;
        private static readonly Dictionary<string, Object> Cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Object> Placeholders = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();
        private static readonly JsonDocumentOptions Options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

        private static Dictionary<string, string> Files
        {
            get
            {
                if (_files == null)
                {
                    _files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    string root = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources");
                    if (Directory.Exists(root))
                    {
                        foreach (string file in Directory.GetFiles(root, "*.json", SearchOption.AllDirectories))
                        {
                            string rel = Path.GetRelativePath(root, file).Replace('\\', '/');
                            _files[rel.Substring(0, rel.Length - 5)] = file;
                        }
                    }
                }
                return _files;
            }
        }

        public static Object Load(string path)
        {
            Object cached;
            if (Cache.TryGetValue(path, out cached))
            {
                return cached;
            }
            string file;
            if (!Files.TryGetValue(path, out file))
            {
                return null;
            }
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), Options))
            {
                JsonElement root = doc.RootElement;
                JsonElement assetType;
                if (root.TryGetProperty("asset", out assetType))
                {
                    Object asset = (Object)Activator.CreateInstance(FindType(assetType.GetString()), true);
                    asset.name = Path.GetFileName(path);
                    Cache[path] = asset;
                    JsonElement fields;
                    if (root.TryGetProperty("fields", out fields))
                    {
                        SetMembers(asset, fields, null);
                    }
                    return asset;
                }
                List<KeyValuePair<Component, JsonElement>> pending = new List<KeyValuePair<Component, JsonElement>>();
                GameObject go = BuildTree(root, null, pending, Path.GetFileName(path));
                go.prefabPath = path;
                Cache[path] = go;
                foreach (KeyValuePair<Component, JsonElement> p in pending)
                {
                    SetMembers(p.Key, p.Value, go);
                }
                return go;
            }
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            return As(Load(path), systemTypeInstance);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string prefix = path.TrimEnd('/') + "/";
            List<T> result = new List<T>();
            foreach (string key in Files.Keys.OrderBy(k => k, StringComparer.OrdinalIgnoreCase))
            {
                if (prefix == "/" || key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    T found = As(Load(key), typeof(T)) as T;
                    if (found != null)
                    {
                        result.Add(found);
                    }
                }
            }
            return result.ToArray();
        }

        internal static void Reset()
        {
            Cache.Clear();
            Placeholders.Clear();
        }

        private static Object As(Object found, Type type)
        {
            if (found == null || type.IsInstanceOfType(found))
            {
                return found;
            }
            GameObject go = found as GameObject;
            if (go != null && typeof(Component).IsAssignableFrom(type))
            {
                return go.GetComponent(type);
            }
            return null;
        }

        internal static Type FindType(string name)
        {
            Type found;
            if (Types.TryGetValue(name, out found))
            {
                return found;
            }
            for (int pass = 0; pass < 2 && found == null; pass++)
            {
                if (pass == 1)
                {
                    foreach (string assembly in new[] { "Assembly-CSharp", "Plugins" })
                    {
                        try
                        {
                            Assembly.Load(assembly);
                        }
                        catch (IOException)
                        {
                        }
                    }
                }
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    found = found ?? a.GetType(name);
                }
            }
            if (found == null)
            {
                throw new TypeLoadException("Resources: no type named " + name);
            }
            Types[name] = found;
            return found;
        }

        private static GameObject BuildTree(JsonElement e, Transform parent, List<KeyValuePair<Component, JsonElement>> pending, string defaultName)
        {
            JsonElement v;
            GameObject go = new GameObject(e.TryGetProperty("name", out v) ? v.GetString() : defaultName, false);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            if (e.TryGetProperty("active", out v))
            {
                go.SetActive(v.GetBoolean());
            }
            if (e.TryGetProperty("layer", out v))
            {
                go.layer = v.GetInt32();
            }
            if (e.TryGetProperty("tag", out v))
            {
                go.tag = v.GetString();
            }
            if (e.TryGetProperty("position", out v))
            {
                go.transform.localPosition = (Vector3)Convert(v, typeof(Vector3), null);
            }
            if (e.TryGetProperty("rotation", out v))
            {
                go.transform.localRotation = (Quaternion)Convert(v, typeof(Quaternion), null);
            }
            if (e.TryGetProperty("scale", out v))
            {
                go.transform.localScale = (Vector3)Convert(v, typeof(Vector3), null);
            }
            if (e.TryGetProperty("components", out v))
            {
                List<Component> listed = new List<Component>();
                foreach (JsonElement ce in v.EnumerateArray())
                {
                    Type type = FindType(ce.GetProperty("type").GetString());
                    Component c = go.components.Find(x => x.GetType() == type && !listed.Contains(x));
                    if (c == null)
                    {
                        c = go.AddComponent(type);
                    }
                    listed.Add(c);
                    JsonElement fields;
                    if (ce.TryGetProperty("fields", out fields))
                    {
                        pending.Add(new KeyValuePair<Component, JsonElement>(c, fields));
                    }
                }
            }
            if (e.TryGetProperty("children", out v))
            {
                foreach (JsonElement child in v.EnumerateArray())
                {
                    BuildTree(child, go.transform, pending, "GameObject");
                }
            }
            return go;
        }

        private static void SetMembers(object target, JsonElement fields, GameObject root)
        {
            foreach (JsonProperty p in fields.EnumerateObject())
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                bool done = false;
                for (Type t = target.GetType(); t != null && !done; t = t.BaseType)
                {
                    FieldInfo f = t.GetField(p.Name, flags);
                    if (f != null)
                    {
                        f.SetValue(target, Convert(p.Value, f.FieldType, root));
                        done = true;
                        continue;
                    }
                    PropertyInfo prop = t.GetProperty(p.Name, flags);
                    if (prop != null && prop.GetSetMethod(true) != null)
                    {
                        prop.SetValue(target, Convert(p.Value, prop.PropertyType, root));
                        done = true;
                    }
                }
                if (!done)
                {
                    throw new MissingFieldException(target.GetType().FullName, p.Name);
                }
            }
        }

        private static object Convert(JsonElement v, Type type, GameObject root)
        {
            JsonElement inner;
            if (v.ValueKind == JsonValueKind.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (v.ValueKind == JsonValueKind.Object && v.TryGetProperty("ref", out inner))
            {
                string path = inner.GetString();
                Transform found = path == string.Empty ? root.transform : root.transform.Find(path);
                if (found == null)
                {
                    throw new ArgumentException("Resources: no part " + path + " in " + root.name);
                }
                return type == typeof(GameObject) ? found.gameObject : (object)found.gameObject.GetComponent(type);
            }
            if (v.ValueKind == JsonValueKind.Object && v.TryGetProperty("prefab", out inner))
            {
                return Load(inner.GetString(), type);
            }
            if (type == typeof(string))
            {
                return v.GetString();
            }
            if (type == typeof(bool))
            {
                return v.ValueKind == JsonValueKind.Number ? v.GetDouble() != 0 : v.GetBoolean();
            }
            if (type.IsEnum)
            {
                return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString(), true) : Enum.ToObject(type, v.GetInt64());
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                return System.Convert.ChangeType(v.GetDouble(), type, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(type) && v.ValueKind == JsonValueKind.String)
            {
                return Placeholder(type, v.GetString());
            }
            if (type == typeof(Quaternion) && v.GetArrayLength() == 3)
            {
                return Quaternion.Euler((Vector3)Convert(v, typeof(Vector3), root));
            }
            if (type == typeof(AnimationCurve))
            {
                return new AnimationCurve((Keyframe[])Convert(v, typeof(Keyframe[]), root));
            }
            if (type.IsArray)
            {
                Array array = Array.CreateInstance(type.GetElementType(), v.GetArrayLength());
                int i = 0;
                foreach (JsonElement item in v.EnumerateArray())
                {
                    array.SetValue(Convert(item, type.GetElementType(), root), i++);
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (JsonElement item in v.EnumerateArray())
                {
                    list.Add(Convert(item, type.GetGenericArguments()[0], root));
                }
                return list;
            }
            if (v.ValueKind == JsonValueKind.Number)
            {
                MethodInfo implicitInt = type.GetMethod("op_Implicit", new[] { typeof(int) });
                return implicitInt.Invoke(null, new object[] { v.GetInt32() });
            }
            if (v.ValueKind == JsonValueKind.Array)
            {
                ConstructorInfo ctor = type.GetConstructors().First(c => c.GetParameters().Length == v.GetArrayLength());
                ParameterInfo[] ps = ctor.GetParameters();
                object[] args = v.EnumerateArray().Select((item, i) => Convert(item, ps[i].ParameterType, root)).ToArray();
                return ctor.Invoke(args);
            }
            object value = type.IsValueType ? Activator.CreateInstance(type) : Activator.CreateInstance(type, true);
            SetMembers(value, v, root);
            return value;
        }

        private static Object Placeholder(Type type, string name)
        {
            string key = type.FullName + "|" + name;
            Object asset;
            if (!Placeholders.TryGetValue(key, out asset))
            {
                asset = (Object)Activator.CreateInstance(type, true);
                asset.name = name;
                Placeholders[key] = asset;
            }
            return asset;
        }
    }
}

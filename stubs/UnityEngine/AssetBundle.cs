// Stands in for UnityEngine.AssetBundle and AssetBundleManifest. A bundle file here is the stand-in's own plain JSON:
//   {"scenes":["Assets/Maps/Reef.unity", ...], "assets":["name", ...], "manifest":["other bundle", ...]}
// (all keys optional). "scenes" are its scene paths; each of "assets" loads as a placeholder object of that name;
// "manifest", when present, makes the bundle hold an AssetBundleManifest listing those bundles.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private string[] _scenes = new string[0];
        private readonly List<Object> _assets = new List<Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            var bundle = new AssetBundle();
            bundle.name = Path.GetFileName(path);
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(File.ReadAllText(path));
            }
            catch (JsonException)
            {
                Debug.LogError("Failed to read data for the AssetBundle '" + path + "'.");
                return null;
            }
            using (doc)
            {
                JsonElement root = doc.RootElement;
                JsonElement value;
                if (root.TryGetProperty("scenes", out value))
                {
                    bundle._scenes = Strings(value);
                }
                if (root.TryGetProperty("assets", out value))
                {
                    foreach (string assetName in Strings(value))
                    {
                        bundle._assets.Add(new TextAsset { name = assetName });
                    }
                }
                if (root.TryGetProperty("manifest", out value))
                {
                    bundle._assets.Add(new AssetBundleManifest(Strings(value)) { name = "AssetBundleManifest" });
                }
            }
            return bundle;
        }

        private static string[] Strings(JsonElement array)
        {
            var result = new List<string>();
            foreach (JsonElement item in array.EnumerateArray())
            {
                result.Add(item.GetString());
            }
            return result.ToArray();
        }

        public string[] GetAllScenePaths()
        {
            return (string[])_scenes.Clone();
        }

        public Object[] LoadAllAssets()
        {
            return _assets.ToArray();
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (var asset in _assets)
                {
                    DestroyImmediate(asset);
                }
            }
            _assets.Clear();
            _scenes = new string[0];
        }
    }

    public class AssetBundleManifest : Object
    {
        private readonly string[] _bundles;

        internal AssetBundleManifest(string[] bundles)
        {
            _bundles = bundles;
        }

        public string[] GetAllAssetBundles()
        {
            return (string[])_bundles.Clone();
        }
    }
}

using System.Collections.Generic;
using Assets.Code.Generic;
using UnityEngine;

public class GFX : Monosingleton<GFX>
{
    public string Folder = "GFX/";
    public float Lifetime = 5f;

    private readonly Dictionary<string, GameObject> _effects = new Dictionary<string, GameObject>();

    public GameObject Spawn(string name, Vector3 position, Quaternion rotation)
    {
        GameObject prefab;
        if (!_effects.TryGetValue(name, out prefab))
        {
            prefab = Resources.Load<GameObject>(Folder + name);
            _effects[name] = prefab;
        }
        if (prefab == null)
        {
            Debug.LogWarning("GFX: no effect named " + name);
            return null;
        }

        GameObject effect = (GameObject)Instantiate(prefab, position, rotation);
        effect.name = name;
        if (Lifetime > 0)
            Destroy(effect, Lifetime);
        return effect;
    }

    public GameObject Spawn1(string name, Vector3 position, Vector3 direction)
    {
        return Spawn(name, position, Quaternion.LookRotation(direction));
    }
}

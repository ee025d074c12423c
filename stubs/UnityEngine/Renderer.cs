// Stands in for UnityEngine.Renderer and its kinds (MeshRenderer, SkinnedMeshRenderer, SpriteRenderer, TrailRenderer,
// ParticleSystemRenderer) and MeshFilter: they hold what the game sets (materials, shadows, blend shapes...); nothing
// is drawn. In prefab JSON a renderer's materials are "sharedMaterial" (a material name) or "m_Materials" (a list).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private Material[] m_Materials = new Material[0];
        [NonSerialized] private bool _ownsMaterial;
        [NonSerialized] private MaterialPropertyBlock _block;

        public bool enabled = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool motionVectors = true;

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                var materials = (Material[])m_Materials.Clone();
                if (materials.Length == 0)
                {
                    materials = new Material[1];
                }
                materials[0] = value;
                m_Materials = materials;
                _ownsMaterial = false;
            }
        }

        public Material material
        {
            get
            {
                Material shared = sharedMaterial;
                if (shared != null && !_ownsMaterial)
                {
                    var copy = new Material(shared);
                    copy.name = shared.name + " (Instance)";
                    sharedMaterial = copy;
                    _ownsMaterial = true;
                }
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                _ownsMaterial = true;
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            _block = new MaterialPropertyBlock();
            foreach (var pair in properties.Values)
            {
                _block.Values[pair.Key] = pair.Value;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public enum SkinQuality
    {
        Auto = 0,
        Bone1 = 1,
        Bone2 = 2,
        Bone4 = 4
    }

    public class SkinnedMeshRenderer : Renderer
    {
        private Dictionary<int, float> _weights = new Dictionary<int, float>();

        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        public SkinQuality quality;

        public float GetBlendShapeWeight(int index)
        {
            float weight;
            return _weights.TryGetValue(index, out weight) ? weight : 0f;
        }

        public void SetBlendShapeWeight(int index, float value)
        {
            _weights[index] = value;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class TrailRenderer : Renderer
    {
        public void Clear()
        {
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }
}

/*
 * Holds shared rendering assets (wound decals, materials, particle prefabs, a baby prefab and an
 * original-to-low-poly mesh list) and derives materials and meshes from them on request.
 * GetCamoMat copies InvisibleMaterial and carries over a base material's textures. GetLowPolyMesh
 * builds its mesh lookup from FishLowPolyList on the first call and reuses it afterwards.
 * GetScalesMat keeps one material per string key, built from the first arguments given for that
 * key.
 */
namespace Assets.Code.GameLogic
{
    using System.Collections.Generic;
    using Assets.Code.GameLogic.Things.SpecialFishes;
    using Assets.Code.GameLogic.Things.Extensions;
    using Assets.Code.Libaries.Generic;
    using UnityEngine;

    public class MaterialManager : AutoSerializedAsset<MaterialManager>
    {
        public List<DS_SkinnedDecals> WoundPrefabs;
        public Material InvisibleMaterial;
        public Material NightSkybox;
        public Material ZombieEyeMaterial;
        public Material ZombieEyeMaterialRed;
        public Material DolphinMaterial;
        public Material PosionFoodMaterial;
        public AnimationCurve ExtrapolateCurve;
        public GameObject LoveParticle;
        public GameObject AmbushTrail;
        public Baby BabyPrefab;
        /// <summary>
        /// Each original mesh may appear only once, because building the lookup uses
        /// Dictionary.Add, which throws on a duplicate key.
        /// </summary>
        public List<MyStruct> FishLowPolyList;

        /// <summary>
        /// Filled on the first GetLowPolyMesh call and never rebuilt, so later changes to
        /// FishLowPolyList are not seen.
        /// </summary>
        private Dictionary<Mesh, Mesh> _meshesDictionary;
        /// <summary>
        /// Keyed by the caller's string; once a key is present, the textures and material passed in
        /// later calls are ignored.
        /// </summary>
        private Dictionary<string, Material> scalesMaterials;

        public static Material GetCamoMat(Material baseMat)
        {
            // A null material, or one without _MainTex, is logged and handed back unchanged, so
            // null stays null.
            if (baseMat == null || !baseMat.HasProperty("_MainTex"))
            {
                Debug.LogError("Get camo mat does not work for material: " + baseMat);
                return baseMat;
            }

            // Each call makes a new material instance; nothing is cached here.
            Material mat = Instantiate(Instance.InvisibleMaterial);
            mat.SetTexture("_MainTex", baseMat.GetTexture("_MainTex"));
            // Property names differ between the two shaders: _BumpMap feeds _NormalTex and
            // _EmissionMap feeds _Emission.
            mat.SetTexture("_NormalTex", baseMat.GetTexture("_BumpMap"));
            mat.SetTexture("_Emission", baseMat.GetTexture("_EmissionMap"));

            mat.SetFloat("_Fade", 0.5f);
            // The gloss map is copied only when the base material defines it, so other materials
            // keep the invisible material's own value.
            if (baseMat.HasProperty("_SpecGlossMap"))
            {
                mat.SetTexture("_SpecGlossMap", baseMat.GetTexture("_SpecGlossMap"));
            }
            return mat;
        }

        [System.Serializable]
        public struct MyStruct
        {
            public Mesh original;
            public Mesh lowPoly;
        }

        /// <summary>
        /// isPrebaked is true only when a low-poly mesh was found; for example, a mesh listed as an
        /// original returns its lowPoly with true, and any other mesh is returned unchanged with
        /// false.
        /// </summary>
        public static Mesh GetLowPolyMesh(Mesh sharedMesh, out bool isPrebaked, SkinnedMeshRenderer skinnedMeshRenderer = null)
        {
            isPrebaked = false;
            if (Asset._meshesDictionary == null)
            {
                Asset._meshesDictionary = new Dictionary<Mesh, Mesh>();
                foreach (MyStruct s in Asset.FishLowPolyList)
                {
                    Asset._meshesDictionary.Add(s.original, s.lowPoly);
                }
            }

            if (Asset._meshesDictionary.ContainsKey(sharedMesh))
            {
                isPrebaked = true;
                return Asset._meshesDictionary[sharedMesh];
            }
            return sharedMesh;
        }

        public static Material GetScalesMat(string key, DetailRenderer detailRenderer, Material sharedMaterial)
        {
            if (Instance.scalesMaterials == null)
            {
                Instance.scalesMaterials = new Dictionary<string, Material>();
            }

            // On the first call for a key, the copy takes its shader settings from sharedMaterial
            // and its albedo, metallic and normal textures from detailRenderer.BaseMaterial.
            if (!Instance.scalesMaterials.ContainsKey(key))
            {
                var mat = Instantiate(sharedMaterial);
                mat.SetTexture("_MainTex", detailRenderer.BaseMaterial.GetTexture("_MainTex"));
                mat.SetTexture("_MetallicGlossMap", detailRenderer.BaseMaterial.GetTexture("_MetallicGlossMap"));
                mat.SetTexture("_BumpMap", detailRenderer.BaseMaterial.GetTexture("_BumpMap"));

                Instance.scalesMaterials.Add(key, mat);
                return mat;
            }
            return Instance.scalesMaterials[key];
        }
    }
}

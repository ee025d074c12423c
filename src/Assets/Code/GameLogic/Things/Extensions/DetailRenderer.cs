/*
 * Builds the renderers for a LivingEntity's animated model and hands them back in a fixed
 * four-slot array. The slots hold the original skinned mesh marked HD, a static low-poly copy, a
 * wound decal renderer and a sprint bubble effect. The entity also keeps the last two through
 * WoundDecals and SprintRender. Each DetailRenderer caches its Renderer and shared material in
 * Awake, which the builder reads straight after AddComponent. The bubble prefab is loaded once
 * from Resources and cached in a static field.
 */
using Assets.Code;
using Assets.Code.GameLogic.Things.Extensions;
using Edelweiss.DecalSystem;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Extensions
{
    public class DetailRenderer : MonoBehaviour
    {
        /// <summary>
        /// True for the full-detail pieces and false for the low-poly copy.
        /// </summary>
        public bool HD;
        public Renderer Renderer;
        public Material BaseMaterial;
        private static SprintBoostRenderer _sprintBoostPrefab;

        protected virtual void Awake()
        {
            Renderer = GetComponent<Renderer>();
            if (Renderer != null)
                BaseMaterial = Renderer.sharedMaterial;
        }

        /// <summary>
        /// Slots: 0 original mesh, 1 low-poly copy, 2 wound decals, 3 sprint bubbles. Slots 2 and 3
        /// hold DecalRenderer and SprintBoostRenderer, which must therefore be DetailRenderer
        /// subtypes. Throws if the model has no SkinnedMeshRenderer.
        /// </summary>
        public static DetailRenderer[] SetupDetailRenderers(LivingEntity e, Animation a)
        {
            DetailRenderer[] result = new DetailRenderer[4];


            SkinnedMeshRenderer originalMesh = null;
            // With five or fewer children, only direct children are checked and the first with a
            // SkinnedMeshRenderer wins; otherwise the whole hierarchy is searched.
            if (a.transform.childCount <= 5)
            {
                for (int i = 0; i < a.transform.childCount; i++)
                {
                    originalMesh = a.transform.GetChild(i).GetComponent<SkinnedMeshRenderer>();
                    if (originalMesh != null) break;
                }
            }
            else
            {
                originalMesh = a.GetComponentInChildren<SkinnedMeshRenderer>();
            }

            if (originalMesh == null) throw new System.Exception("Unable to find skinned mesh renderer");

            result[0] = originalMesh.gameObject.AddComponent<DetailRenderer>();
            result[0].HD = true;
            bool useColors = false;
            var mpt = new MaterialPropertyBlock();
            // One random hue shift per call, each of x, y and z in [-1, 1] and w zero, so both
            // meshes get the same colour.
            Vector4 hsv = new Vector4(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));


            // The tint only applies when the shader name contains this text.
            if (result[0].Renderer.sharedMaterial.shader.name.Contains("FishHueShiftShader"))
            {
                useColors = true;
                mpt.SetVector("_HSV", hsv);
                result[0].Renderer.SetPropertyBlock(mpt);

            }


            bool isNew;
            var lowPart = new GameObject("LowDetail");
            lowPart.AddComponent<MeshFilter>().sharedMesh = MaterialManager.GetLowPolyMesh(originalMesh.sharedMesh, out isNew, originalMesh);
            var lowRenderer = lowPart.AddComponent<MeshRenderer>();
            lowRenderer.sharedMaterial = originalMesh.sharedMaterial;
            // The low-poly copy casts no shadows.
            lowRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

            result[1] = lowPart.AddComponent<DetailRenderer>();
            result[1].HD = false;

            result[1].transform.parent = a.transform;
            result[1].transform.localPosition = originalMesh.transform.localPosition;
            result[1].transform.localScale = originalMesh.transform.localScale;
            // Position and scale come from the skinned mesh, but rotation comes from the first
            // child of the mesh's parent.
            result[1].transform.localEulerAngles = originalMesh.transform.parent.GetChild(0).transform.localEulerAngles;
            if (useColors)
            {
                mpt.SetVector("_HSV", hsv);
                result[1].Renderer.SetPropertyBlock(mpt);
            }

            // The wound decals sit under the animation object at identity local transform and are
            // bound to the original skinned mesh.
            var decals = new GameObject("Wounds").AddComponent<DecalRenderer>();
            decals.l_SkinnedMeshRenderer = originalMesh;

            decals.transform.parent = a.transform;
            decals.transform.localScale = Vector3.one;
            decals.transform.localRotation = Quaternion.identity;
            decals.transform.localPosition = Vector3.zero;
            decals.HD = true;
            result[2] = decals;
            e.WoundDecals = decals;

            SprintBoostRenderer sprintDecals = GameObject.Instantiate(SprintBoostPrefab.gameObject).GetComponent<SprintBoostRenderer>();

            sprintDecals.transform.parent = a.transform.parent;
            sprintDecals.transform.localScale = Vector3.one;
            // The bubbles are parented one level above the animation, turned −90° in yaw and
            // placed 0.5 back along local −z.
            sprintDecals.transform.localEulerAngles = new Vector3(0, -90, 0);
            sprintDecals.transform.localPosition = -Vector3.forward * 0.5f;
            sprintDecals.HD = true;
            result[3] = sprintDecals;
            e.SprintRender = sprintDecals;
            return result;
        }

        public static SprintBoostRenderer SprintBoostPrefab
        {
            get
            {
                // Loads on first use and caches; while Resources.Load returns null, each access
                // tries again.
                if (_sprintBoostPrefab == null)
                    _sprintBoostPrefab = Resources.Load<SprintBoostRenderer>("RandomPrefabs/Blue Bubble Burst");
                return _sprintBoostPrefab;
            }
        }
    }
}

/*
 * Keeps a capped, oldest-first list of decal projectors on the skinned mesh in
 * l_SkinnedMeshRenderer and rebuilds their geometry with the Edelweiss decal system. Start must
 * run before AddProjector, because it creates the decal instance, mesh and cutter that
 * AddProjector uses. AddProjector drops the oldest projector when the cap is reached, projects the
 * new one onto the mesh, cuts and offsets it, and calls UpdateDecals. UpdateDecals pushes the mesh
 * to the decal instance only when the projector count differs from last_decals.
 */
using UnityEngine;
using System.Collections.Generic;
using Edelweiss.DecalSystem;

namespace Assets.Code.GameLogic.Things.Extensions
{
    public class DecalRenderer : DetailRenderer
    {
        private DS_SkinnedDecals m_DecalsInstance;
        /// <summary>
        /// Projector count at the last push to the decal instance. UpdateDecals compares against it
        /// to skip repeat pushes, and -1 forces the next push.
        /// </summary>
        private int last_decals;

        private SkinnedDecalsMesh m_DecalsMesh;
        private SkinnedDecalsMeshCutter m_DecalsMeshCutter;

        /// <summary>
        /// Ordered oldest first, so eviction always takes index 0.
        /// </summary>
        private List<SkinnedDecalProjector> m_DecalProjectors = new List<SkinnedDecalProjector>();

        [SerializeField]
        private int m_MaximumNumberOfProjectors = 10;
        [SerializeField]
        private float m_DecalProjectorOffset = 1.0f;
        [SerializeField]
        private Vector3 m_DecalProjectorScale = new Vector3(1.0f, 1.0f, 3.0f);
        [SerializeField]
        private float m_CullingAngle = 100.0f;
        [SerializeField]
        private float m_MeshOffset = 0.01f;

        /// <summary>
        /// Must be set before AddProjector, which reads its shared mesh, bones, quality and
        /// transform.
        /// </summary>
        public SkinnedMeshRenderer l_SkinnedMeshRenderer { get; set; }

        void Start()
        {
            // Copies the first WoundPrefabs entry and parents it with zero local offset, so the
            // decals move with this object.
            m_DecalsInstance = GameObject.Instantiate(AutoSerializedAsset<MaterialManager>.Asset.WoundPrefabs[0]) as DS_SkinnedDecals;

            m_DecalsInstance.transform.parent = transform;
            m_DecalsInstance.transform.localPosition = Vector3.zero;
            m_DecalsInstance.transform.localRotation = Quaternion.identity;
            m_DecalsInstance.UseVertexColors = false;


            if (m_DecalsInstance == null)
            {
                Debug.LogError("The decals prefab does not contain a DS_SkinnedDecals instance!");
            }
            else
            {
                m_DecalsMesh = new SkinnedDecalsMesh(m_DecalsInstance);
                m_DecalsMeshCutter = new SkinnedDecalsMeshCutter();
            }
        }



        public void UpdateDecals()
        {
            if (m_DecalsInstance == null || m_DecalsInstance.uvRectangles == null) return;

            try
            {

                // Example: at the cap of 10, RemoveOldest sets last_decals to -1 and the new
                // projector brings the count back to 10. Since 10 differs from -1, the mesh is
                // pushed.
                if (m_DecalProjectors.Count != last_decals)
                {
                    // No push happens while the decals mesh holds no normals yet.
                    if (m_DecalsMesh.Normals.Count > 0)
                    {
                        m_DecalsInstance.UpdateDecalsMeshes(m_DecalsMesh);
                    }

                    last_decals = m_DecalProjectors.Count;
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Empties the projector list, reinitializes the mesh from the instance, then updates both
        /// the skinned and regular decal meshes.
        /// </summary>
        private void Clear()
        {
            while (m_DecalProjectors.Count > 0)
            {
                m_DecalsMesh.ClearAll();
                m_DecalProjectors.Clear();
                m_DecalsMesh.Initialize(m_DecalsInstance);
            }
            m_DecalsInstance.UpdateSkinnedDecalsMeshes(m_DecalsMesh);
            m_DecalsInstance.UpdateDecalsMeshes(m_DecalsMesh);
        }

        public void AddProjector(Vector3 direction, Vector3 worldPoint, Vector3 scale, Vector3 Up, int uvID = -1)
        {
            // With the default cap of 10, adding an eleventh projector first removes index 0, so
            // the count stays at 10.
            if (m_DecalProjectors.Count >= m_MaximumNumberOfProjectors)
            {
                RemoveOldest();
            }

            Vector3 position = worldPoint;
            Quaternion projectorRotation = ProjectorRotationUtility.ProjectorRotation(direction, Up);
            Mesh sharedMesh = l_SkinnedMeshRenderer.sharedMesh;

            // The eviction above has already happened when this returns.
            if (m_DecalsInstance == null || m_DecalsInstance.uvRectangles == null) return;


            try
            {
                if (uvID == -1)
                {
                    // The integer Random.Range excludes its upper bound, so this picks a valid
                    // index into uvRectangles.
                    uvID = UnityEngine.Random.Range(0, m_DecalsInstance.uvRectangles.Length);
                }

                // The projector's y scale is enlarged by 20, so (1, 1, 3) becomes (1, 21, 3).
                SkinnedDecalProjector newProjector = new SkinnedDecalProjector(position, projectorRotation, new Vector3(scale.x, scale.y+20, scale.z), m_CullingAngle, m_MeshOffset, uvID, uvID, UnityEngine.Color.white);
                m_DecalProjectors.Add(newProjector);
                m_DecalsMesh.AddProjector(newProjector);

                Matrix4x4 mesh2WorldMatrix = l_SkinnedMeshRenderer.transform.worldToLocalMatrix;
                Matrix4x4 world2MeshMatrix = l_SkinnedMeshRenderer.transform.localToWorldMatrix;
                // Adds the renderer's mesh and bones under the active projector.
                m_DecalsMesh.Add(sharedMesh, l_SkinnedMeshRenderer.bones, l_SkinnedMeshRenderer.quality, mesh2WorldMatrix, world2MeshMatrix);

                // Cutting must come before offsetting the new projector's vertices and before the
                // push.
                m_DecalsMeshCutter.CutDecalsPlanes(m_DecalsMesh);
                m_DecalsMesh.OffsetActiveProjectorVertices();
                UpdateDecals();
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        public void RemoveOldest()
        {
            if (m_DecalProjectors.Count == 0) return;
            SkinnedDecalProjector firstProjector = m_DecalProjectors[0];
            m_DecalProjectors.RemoveAt(0);
            m_DecalsMesh.RemoveProjector(firstProjector);
            last_decals = -1;
        }
    }
}

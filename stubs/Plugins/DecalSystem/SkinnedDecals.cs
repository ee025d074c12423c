// Stands in for the Edelweiss Decal System's skinned decals: projectors are kept, but no decal geometry is cut or drawn.
using System;
using System.Collections.Generic;
using Edelweiss.DecalSystem;
using UnityEngine;

public class DS_SkinnedDecals : MonoBehaviour
{
    public bool UseVertexColors = true;
    public UVRectangle[] uvRectangles = new UVRectangle[0];

    public void UpdateDecalsMeshes(SkinnedDecalsMesh decalsMesh)
    {
    }

    public void UpdateSkinnedDecalsMeshes(SkinnedDecalsMesh decalsMesh)
    {
    }
}

namespace Edelweiss.DecalSystem
{
    [Serializable]
    public class UVRectangle
    {
        public Vector2 lowerLeftUV;
        public Vector2 upperRightUV = Vector2.one;
    }

    public static class ProjectorRotationUtility
    {
        public static Quaternion ProjectorRotation(Vector3 forward, Vector3 up)
        {
            if (Vector3.Cross(forward, up).sqrMagnitude < 1e-8f)
            {
                up = Mathf.Abs(forward.y) < 0.99f * forward.magnitude ? Vector3.up : Vector3.forward;
            }
            return Quaternion.LookRotation(forward, up);
        }
    }

    public class SkinnedDecalProjector
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public Vector3 Scale;
        public float CullingAngle;
        public float MeshOffset;
        public int UV1RectangleIndex;
        public int UV2RectangleIndex;
        public Color VertexColor;

        public SkinnedDecalProjector(Vector3 position, Quaternion rotation, Vector3 scale, float cullingAngle, float meshOffset, int uv1RectangleIndex, int uv2RectangleIndex, Color vertexColor)
        {
            Position = position;
            Rotation = rotation;
            Scale = scale;
            CullingAngle = cullingAngle;
            MeshOffset = meshOffset;
            UV1RectangleIndex = uv1RectangleIndex;
            UV2RectangleIndex = uv2RectangleIndex;
            VertexColor = vertexColor;
        }
    }

    public class SkinnedDecalsMesh
    {
        public readonly List<SkinnedDecalProjector> Projectors = new List<SkinnedDecalProjector>();
        public readonly List<Vector3> Normals = new List<Vector3>();
        public DS_SkinnedDecals Decals;

        public SkinnedDecalsMesh(DS_SkinnedDecals decals)
        {
            Initialize(decals);
        }

        public void Initialize(DS_SkinnedDecals decals)
        {
            Decals = decals;
        }

        public void AddProjector(SkinnedDecalProjector projector)
        {
            Projectors.Add(projector);
        }

        public void RemoveProjector(SkinnedDecalProjector projector)
        {
            Projectors.Remove(projector);
        }

        public void ClearAll()
        {
            Projectors.Clear();
            Normals.Clear();
        }

        // The real mesh takes the triangles of the skinned mesh under the active projector here; no geometry is taken.
        public void Add(Mesh mesh, Transform[] bones, SkinQuality quality, Matrix4x4 worldToMeshMatrix, Matrix4x4 meshToWorldMatrix)
        {
        }

        public void OffsetActiveProjectorVertices()
        {
        }
    }

    public class SkinnedDecalsMeshCutter
    {
        public void CutDecalsPlanes(SkinnedDecalsMesh decalsMesh)
        {
        }
    }
}

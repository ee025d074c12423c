// Stands in for PlayWay Water (Water, WaterGeometry, WindWaves): they hold the settings the game sets; no water is simulated or drawn.
using System;
using UnityEngine;

namespace PlayWay.Water
{
    public class Water : MonoBehaviour
    {
        public WaterGeometry Geometry = new WaterGeometry();
    }

    [Serializable]
    public class WaterGeometry
    {
        public enum Type
        {
            RadialGrid,
            CustomMeshes
        }

        public Type GeometryType = Type.RadialGrid;
        public int baseVertexCount;
        public int tesselatedBaseVertexCount;

        // The real geometry rebuilds its meshes here; this one has none.
        public void OnValidate(Water water)
        {
        }
    }

    public class WindWaves : MonoBehaviour
    {
        public int Resolution = 128;
    }
}

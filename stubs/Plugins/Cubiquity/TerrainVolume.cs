// Stands in for Cubiquity's TerrainVolume and its voxel data as TerrainUtilities reads them; no voxels are kept, so every voxel reads as empty.
using UnityEngine;

namespace Cubiquity
{
    public class TerrainVolume : MonoBehaviour
    {
        public TerrainVolumeData data = new TerrainVolumeData();
    }

    public class TerrainVolumeData
    {
        public MaterialSet GetVoxel(int x, int y, int z)
        {
            return new MaterialSet();
        }
    }

    public class MaterialSet
    {
        public readonly WeightsArray weights = new WeightsArray();

        public class WeightsArray
        {
            private readonly byte[] _weights = new byte[4];

            public int Length
            {
                get { return _weights.Length; }
            }

            public byte this[uint index]
            {
                get { return _weights[index]; }
            }
        }
    }
}

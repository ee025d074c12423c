/*
 * Reports which surface layer lies at a world position on either a Unity Terrain or a Cubiquity
 * TerrainVolume attached to the same GameObject. Start and OnValidate detect the backend and cache
 * its origin. For a Unity terrain they also copy the whole splatmap, so later painting is not
 * seen. The volume is checked second, so it wins when both components are present. GetTerrainLayer
 * maps the strongest texture channel to the designer-set Layers array. GetSandAmount returns the
 * raw weight of one fixed channel.
 */
using UnityEngine;
using Cubiquity;

public class TerrainUtilities : MonoBehaviour {

    TerrainType t;
    Terrain terrain;
    TerrainData terrainData;
    Vector3 terrainPos;
    TerrainVolume _terrainVolume;
    public bool DebugLayer;
    /// <summary>
    /// One entry per texture channel; index n gives the layer type for channel n and is resized by
    /// OnValidate.
    /// </summary>
    public LayerType[] Layers;

    public enum LayerType {
        Sand,
        Grass,
        Ground,
        Coral
    }

    public enum TerrainType
    {
        unity,
        cubiquity,
    }

    void Start()
    {
        if (GetComponent<Terrain>() != null)
        {
            t = TerrainType.unity;
            terrain = GetComponent<Terrain>();
            terrainData = terrain.terrainData;
            terrainPos = terrain.transform.position;
            splatmapData = terrainData.GetAlphamaps(0, 0, terrainData.alphamapWidth, terrainData.alphamapHeight);
        }
        if (GetComponent<TerrainVolume>() != null)
        {
            t = TerrainType.cubiquity;
            _terrainVolume = GetComponent<TerrainVolume>();
            terrainPos = _terrainVolume.transform.position;
        }
    }

    /// <summary>
    /// Returns a weight from 0 to 1 for channel 4 on Unity terrains and channel 0 on Cubiquity
    /// volumes.
    /// </summary>
    public float GetSandAmount(Vector3 worldPos)
    {
        switch (t)
        {
            case TerrainType.unity:
                return GetTextureMix(worldPos)[4];
            case TerrainType.cubiquity:
                return GetTextureMix(worldPos)[0];
            default:
                return 0;
        }

    }

    /// <summary>
    /// Runs in the editor, repeats Start's detection, and then keeps Layers the same length as the
    /// channel count. Resizing replaces the array, so any assignments already made are lost.
    /// </summary>
    void OnValidate()
    {
        if (GetComponent<Terrain>() != null)
        {
            t = TerrainType.unity;
            terrain = GetComponent<Terrain>();
            terrainData = terrain.terrainData;
            terrainPos = terrain.transform.position;
            splatmapData = terrainData.GetAlphamaps(0, 0, terrainData.alphamapWidth, terrainData.alphamapHeight);
        }
        if (GetComponent<TerrainVolume>() != null)
        {
            t = TerrainType.cubiquity;
            _terrainVolume = GetComponent<TerrainVolume>();
            terrainPos = _terrainVolume.transform.position;
        }

        switch (t)
        {
            case TerrainType.unity:
                if (Layers.Length != terrainData.alphamapLayers)
                {
                    Layers = new LayerType[terrainData.alphamapLayers];
                }
                break;
            case TerrainType.cubiquity:
                if (Layers.Length != 4)
                {
                    Layers = new LayerType[4];
                }
                break;
            default:
                break;
        }
    }

    public LayerType GetTerrainLayer(Vector3 WorldPos)
    {
        switch (t)
        {
            case TerrainType.unity:
                // Maps world x and z to alphamap cells. For example, a terrain at x 0 with width
                // 100 and an alphamap width of 512 maps x 25 to 0.25 × 512 = 128. Indices are not
                // clamped, so positions must lie over the terrain.
                int mapX = (int)(((WorldPos.x - terrainPos.x) / terrainData.size.x) * terrainData.alphamapWidth);
                int mapZ = (int)(((WorldPos.z - terrainPos.z) / terrainData.size.z) * terrainData.alphamapHeight);

                float maxMix = 0;
                int maxIndex = 0;

                // Strict comparison keeps the lowest index on ties, and an all-zero cell returns
                // channel 0.
                for (int n = maxIndex; n <= splatmapData.GetUpperBound(2); n++)
                {
                    float currentMix = splatmapData[mapZ, mapX, n];
                    if (currentMix > maxMix)
                    {
                        maxMix = currentMix;
                        maxIndex = n;
                    }
                }
                return Layers[maxIndex];
            case TerrainType.cubiquity:
                // Voxel coordinates are the world offset from the volume origin truncated to
                // integers, with no scaling.
                int x = (int)(WorldPos.x - terrainPos.x);
                int y = (int)(WorldPos.y - terrainPos.y);
                int z = (int)(WorldPos.z - terrainPos.z);

                MaterialSet materials = _terrainVolume.data.GetVoxel(x, y, z);

                float maxMixY = 0;
                int maxIndexY = 0;
                
                for (int n = 0; n < materials.weights.Length; n++)
                {
                    // Byte weights are divided by 255, so 255 becomes 1 and 128 becomes about
                    // 0.502.
                    float currentMix = ((float)materials.weights[(uint)n]) / (float)255;

                    if (currentMix > maxMixY)
                    {
                        maxMixY = currentMix;
                        maxIndexY = n;
                    }
                }

                return Layers[maxIndexY];
            default:
                return LayerType.Sand;
        }
    }

    /// <summary>
    /// Alphamap weights indexed as [z, x, channel], filled only for Unity terrains.
    /// </summary>
    public float[,,] splatmapData;

    /// <summary>
    /// Returns every channel's weight at the position, using the same coordinate mapping as
    /// GetTerrainLayer. Unity values come straight from the cached splatmap, and Cubiquity bytes
    /// are normalised to 0 to 1.
    /// </summary>
    private float[] GetTextureMix(Vector3 WorldPos)
    {
        switch (t)
        {
            case TerrainType.unity:
                int mapX = (int)(((WorldPos.x - terrainPos.x) / terrainData.size.x) * terrainData.alphamapWidth);
                int mapZ = (int)(((WorldPos.z - terrainPos.z) / terrainData.size.z) * terrainData.alphamapHeight);

                float[] cellMix = new float[splatmapData.GetUpperBound(2) + 1];

                for (int n = 0; n < cellMix.Length; n++)
                {
                    cellMix[n] = splatmapData[mapZ, mapX, n];
                }
                return cellMix;
            case TerrainType.cubiquity:
                int x = (int)(WorldPos.x - terrainPos.x);
                int y = (int)(WorldPos.y - terrainPos.y);
                int z = (int)(WorldPos.z - terrainPos.z);
                MaterialSet materials = _terrainVolume.data.GetVoxel(x, y, z);

                float[] cellMixS = new float[materials.weights.Length];

                for (uint n = 0; n < materials.weights.Length; n++)
                {
                    cellMixS[n] = ((float)materials.weights[n]) / (float)255;
                }

                return cellMixS;
            default:
                return null;
        }
    }
}

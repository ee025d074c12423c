// Stands in for UnityEngine.Terrain and TerrainData: no terrain is drawn or collided with here. TerrainData holds
// a splat (alpha) map of alphamapWidth x alphamapHeight x alphamapLayers weights, all zero unless set in prefab JSON
// ("alphamaps": a flat list, layer fastest, then x, then y), and the terrain's size.
namespace UnityEngine
{
    public class Terrain : Behaviour
    {
        public TerrainData terrainData;
    }

    public class TerrainData : Object
    {
        public int alphamapWidth;
        public int alphamapHeight;
        public int alphamapLayers;
        public Vector3 size;
        [SerializeField] private float[] alphamaps = new float[0];

        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            var result = new float[height, width, alphamapLayers];
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    for (int l = 0; l < alphamapLayers; l++)
                    {
                        int index = ((y + j) * alphamapWidth + x + i) * alphamapLayers + l;
                        result[j, i, l] = index < alphamaps.Length ? alphamaps[index] : 0f;
                    }
                }
            }
            return result;
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace DRAVOVIA.Adaptos
{
    [CreateAssetMenu(fileName = "New Adaptos Song Part Pairs", menuName = "Adaptos/New Song Part Pairs", order = 1)]
    public class AdaptosSongPartPairs : ScriptableObject
    {
        public List<SongPartPair> pairs = new List<SongPartPair>();
    }
}

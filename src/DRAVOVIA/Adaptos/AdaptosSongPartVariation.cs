using System;
using UnityEngine;

namespace DRAVOVIA.Adaptos
{
    [Serializable]
    public class AdaptosSongPartVariation
    {
        public AudioClip clip;
        public AdaptosTrackMarker marker;
    }
}

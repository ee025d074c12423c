using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace DRAVOVIA.Adaptos
{
    [Serializable]
    public class AdaptosStinger
    {
        public AudioClip clip;
        public AudioMixerGroup stingerGroup;
        public Vector2 advance = new Vector2(1, 4);
        public List<AdaptosSongPart> nextSongConditions = new List<AdaptosSongPart>();
    }
}

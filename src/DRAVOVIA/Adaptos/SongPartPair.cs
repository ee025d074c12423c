/*
 * Serializable record pairing a source song and part with a target song and part.
 */
using System;
using UnityEngine;

namespace DRAVOVIA.Adaptos
{
    [Serializable]
    public class SongPartPair
    {
        public AdaptosSong fromSong;
        public AdaptosSongPart fromPart;
        public AdaptosSong toSong;
        public AdaptosSongPart toPart;
    }
}

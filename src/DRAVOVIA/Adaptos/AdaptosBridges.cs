/*
 * Holds a list of bridges between a source song, marker and part and a target song, marker and
 * part, each with its own clips and tempo data. TryGetBridge returns the first entry whose six
 * endpoints all match by equality, or null. Bridge timings come from bpm and beat counts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace DRAVOVIA.Adaptos
{
    [Serializable]
    public class AdaptosBridge
    {
        public string name;
        public AdaptosSong fromSong;
        public AdaptosSong toSong;
        public AdaptosTrackMarker fromMarker;
        public AdaptosTrackMarker toMarker;
        public AdaptosSongPart fromPart;
        public AdaptosSongPart toPart;
        public AudioClip[] bridgeClips;
        public AudioMixerGroup targetMixerGroup;
        public double bpm;
        public int beatsLength;
        public int beatsPrecount;
        public AudioClip GetBridgeClip()
        {
            // The int overload of Random.Range excludes its upper bound, so any clip can be
            // picked; an empty array throws.
            return bridgeClips[UnityEngine.Random.Range(0, bridgeClips.Length)];
        }
        public double GetPrecountInSeconds()
        {
            // 60 / bpm gives seconds per beat, so bpm 120 with a precount of 4 gives 0.5 * 4 = 2
            // seconds.
            return 60 / bpm * beatsPrecount;
        }
        public double GetLengthInSeconds()
        {
            return 60 / bpm * beatsLength;
        }
    }
    [CreateAssetMenu(fileName = "New Adaptos Bridge List", menuName = "Adaptos/New Bridge List", order = 1)]
    public class AdaptosBridges : ScriptableObject
    {
        public List<AdaptosBridge> bridges = new List<AdaptosBridge>();
        public void AddBridge()
        {
            bridges.Add(new AdaptosBridge());
        }
        public void DeleteBridge(string named)
        {
            for (int i = 0; i < bridges.Count; i++)
            {
                if (bridges[i].name==named)
                {
                    // Only the first bridge with that name is removed; returning at once avoids
                    // index shifts.
                    bridges.RemoveAt(i);
                    return;
                }
            }
        }
        public AdaptosBridge TryGetBridge(AdaptosSong fromSong, AdaptosTrackMarker fromMarker, AdaptosSong toSong, AdaptosTrackMarker toMarker, AdaptosSongPart fromPart, AdaptosSongPart toPart)
        {
            foreach (var a in bridges)
            {
                if (a.fromSong == fromSong && a.fromMarker == fromMarker && a.toSong == toSong && a.toMarker == toMarker && a.fromPart == fromPart && a.toPart == toPart) { return a; }
            }
            return null;
        }
    }
}

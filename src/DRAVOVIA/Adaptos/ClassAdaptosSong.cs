/*
 * Defines song and song-part assets for the adaptive music player. A song derives its beat and bar
 * lengths from bpm and time signature, walks through its parts starting from the intro, and can
 * jump to a specific part named by a song part pair. A part holds clip variations tagged with
 * track markers, plain and conditional stingers, and its length and cue spacing in bars.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace DRAVOVIA.Adaptos
{
    [CreateAssetMenu(fileName = "New Adaptos Song", menuName = "Adaptos/New Song", order = 1)]
    public class AdaptosSong : ScriptableObject
    {
        public double bpm = 120;
        public AdaptosSongPart intro;
        /// <summary>
        /// Part returned by the last GetNextSongPart call, read back through GetPlayingPart.
        /// </summary>
        AdaptosSongPart lastPlayingPart;
        public Vector2 measure = new Vector2(4,4);
        [HideInInspector]
        public double beatsPerSecond = 2;
        public double beatDuration = 0.5;
        public double barDuration = 2;
        public bool overrideSwitchOnBar = false;
        /// <summary>
        /// Index of the playing part in songParts, where 0 also stands for the intro; -1 means not
        /// started.
        /// </summary>
        public int playStatus = -1;
        public List<AdaptosSongPart> songParts=new List<AdaptosSongPart>() { };
        /// <summary>
        /// Must run before timing is read. bpm 120 in 4/4 gives 2 beats per second, 0.5 s beats and
        /// 2 s bars, while 6/8 at the same tempo gives 0.75 × 4 × 0.5 = 1.5 s bars. It also resets
        /// playStatus so the next part is the intro.
        /// </summary>
        public void Refresh()
        {
            beatsPerSecond = bpm / 60;
            beatDuration = 60f / bpm;
            barDuration = (double)measure.x / (double)measure.y * 4 * beatDuration;
            playStatus = -1;
        }
        public AdaptosSongPart GetPlayingPart()
        {
            return lastPlayingPart;
        }
        /// <summary>
        /// Coming from another song, a pair matching the previous song, its part and this song (the
        /// last match wins) jumps to its target part if that is the intro or in songParts.
        /// Otherwise the intro plays first, then the counter advances and wraps, so with three
        /// parts status 2 goes to 0. After the intro the status is 0, so the next call returns
        /// songParts[1].
        /// </summary>
        public AdaptosSongPart GetNextSongPart(AdaptosSong fromSong, AdaptosSongPart fromPart, AdaptosSongPartPairs pairList)
        {
            if (fromSong != this && pairList)
            {
                SongPartPair requiredPair = null;
                foreach (var p in pairList.pairs)
                {
                    if (p.fromSong == fromSong && p.fromPart == fromPart && p.toSong == this) { requiredPair = p; }
                }
                if (requiredPair != null)
                {
                    if (intro == requiredPair.toPart) { playStatus = 0; lastPlayingPart = intro; return intro; }
                    foreach (var p in songParts)
                    {
                        if (p == requiredPair.toPart) { playStatus = songParts.IndexOf(p); lastPlayingPart = p; return p; }
                    }
                }
            }
            if (playStatus==-1 && intro!=null)
            {
                playStatus = 0;
                lastPlayingPart = intro;
                return intro;
            }
            playStatus = playStatus < songParts.Count - 1 ? playStatus + 1 : 0;
            // A null entry is logged but still returned.
            if (songParts[playStatus] == null) { Debug.LogError($"Part {playStatus} in Song named {name} is null!"); }
            lastPlayingPart = songParts[playStatus];
            return songParts[playStatus];
        }
        public void StopPlaying()
        {
            playStatus = -1;
        }
    }

    [CreateAssetMenu(fileName = "New Adaptos Song Part", menuName = "Adaptos/New Song Part", order = 1)]
    public class AdaptosSongPart : ScriptableObject
    {
        [HideInInspector]
        public AdaptosTrackMarker lastMarker;
        public EnterZone enterZone;
        public AudioMixerGroup mixerGroup;
        public List<AdaptosSongPartVariation> variations = new List<AdaptosSongPartVariation>();
        [SerializeField]
        private List<AdaptosStinger> stingers = new List<AdaptosStinger>();
        [SerializeField]
        private List<AdaptosStinger> conditionalStingers = new List<AdaptosStinger>();
        /// <summary>
        /// Length of the part and spacing of its cue points, both in bars; skipBarsCuePoints must
        /// not be 0 because the player divides by it.
        /// </summary>
        public int barsLength = 4;
        public int skipBarsCuePoints = 1;
        /// <summary>
        /// Conditional stingers whose list contains the next part win, in list order; otherwise a
        /// random plain stinger is returned, or null when there is none.
        /// </summary>
        public AdaptosStinger GetStinger(AdaptosSongPart nextSongPart)
        {
            foreach (AdaptosStinger s in conditionalStingers)
            {
                if (s.nextSongConditions != null && s.nextSongConditions.Contains(nextSongPart)) { return s; }
            }
            return (stingers.Count>0) ? stingers[Random.Range(0, stingers.Count)] : null;
        }
        /// <summary>
        /// Distinct markers of all variations, in first-seen order.
        /// </summary>
        public List<AdaptosTrackMarker> GetPossibleTrackMarkers()
        {
            List<AdaptosTrackMarker> result = new List<AdaptosTrackMarker>();
            foreach (var v in variations)
            {
                if (!result.Contains(v.marker)) result.Add(v.marker);
            }
            return result;
        }
        /// <summary>
        /// Picks at random among variations carrying marker, falling back to any variation when
        /// marker is any or nothing matches; it needs at least one variation. The chosen marker is
        /// recorded in lastMarker.
        /// </summary>
        public AudioClip GetAudioClip(AdaptosTrackMarker marker)
        {
            if (marker != AdaptosTrackMarker.any)
            {
                List<AdaptosSongPartVariation> possibleVariations = new List<AdaptosSongPartVariation>();
                foreach (var v in variations)
                {
                    if (v.marker == marker) { possibleVariations.Add(v); }
                }
                if (possibleVariations.Count > 0)
                {
                    AdaptosSongPartVariation chosenVariation = possibleVariations[Random.Range(0, possibleVariations.Count)];
                    lastMarker = chosenVariation.marker;
                    return chosenVariation.clip;
                }
            }
            AdaptosSongPartVariation returnVariation = variations[Random.Range(0, variations.Count)];
            lastMarker = returnVariation.marker;
            return returnVariation.clip;
        }
    }
}

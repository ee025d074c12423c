/*
 * Drives adaptive game music from one persistent singleton. Each frame it reads the player's
 * danger, the menu and spectating state and the active scene, then picks a song name. Parts are
 * scheduled on the audio DSP clock. All musical times (currentMusicTime, endTimes, nextEndTime)
 * are seconds counted from startMusicTime, and PlayScheduled adds startMusicTime back to get
 * absolute DSP times. PlaySong marks switching as occupied and starts SwitchCoroutine, which picks
 * the next part, an optional bridge and a stinger, schedules them on pooled AudioSources and
 * computes the next cue points; Update re-queues the current song one bar before nextEndTime.
 * Fades and StopPlayingSong act on every pooled source, and StopPlaying resets the clock and can
 * re-run the song choice.
 */
using Assets.Code.GameLogic.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

namespace DRAVOVIA.Adaptos
{
    public class Adaptos : MonoBehaviour
    {
        public AdaptosBridges bridges;
        public AdaptosSongPartPairs songPartPairs;
        public UltraDangerConfig ultraDangerConfig;

        public AdaptosSong playingSong;
        public AdaptosSongPart playingSongPart;
        private AdaptosSong lastSong;
        private AdaptosSongPart lastPlayingPart;
        private AdaptosTrackMarker lastMarker;
        /// <summary>
        /// Filled in Start from every AdaptosSong asset under Resources; FindSong looks songs up
        /// here by asset name.
        /// </summary>
        private List<AdaptosSong> songs = new List<AdaptosSong>();

        /// <summary>
        /// Set by PlaySong and cleared once SwitchCoroutine sees the DSP clock reach the scheduled
        /// start; while it is set, Update does not re-queue the playing song.
        /// </summary>
        bool switchSongOccupied;

        /// <summary>
        /// These fade flags are read by ProcessAdaptiveModel, and FadeOut aborts as soon as
        /// isFadingIn becomes true.
        /// </summary>
        bool isFadingOut;
        bool isFadingIn;

        /// <summary>
        /// Source of the part most recently scheduled by SwitchCoroutine; SwitchCoroutine resets
        /// its reverb filter and StopPlayingSong sets it wet.
        /// </summary>
        AudioSource current;
        /// <summary>
        /// Every source handed out by ReturnOrCreateSource across the three pools, so that fades
        /// and stops reach all of them.
        /// </summary>
        private List<AudioSource> allSources;
        private List<AudioSource> stingers;
        private List<AudioSource> songSources;
        private List<AudioSource> bridgesSources;
        public GameObject sourcePrefab;
        public float reverbTopValue =1000f;
        public float reverbHoldValueTime;
        [HideInInspector]
        public double[] endTimes = new double[1];
        double startMusicTime;
        double currentMusicTime;
        /// <summary>
        /// End of the current part on the same clock; Update schedules the next part one bar before
        /// this time.
        /// </summary>
        double nextEndTime;
        protected static Adaptos _instance;
        public static Adaptos Instance => _instance;
        /// <summary>
        /// The running SwitchCoroutine, kept so StopPlayingSong can stop it; it is set back to null
        /// when the coroutine finishes.
        /// </summary>
        IEnumerator activeSwitching;
        IEnumerator activeReverb;
        /// <summary>
        /// Time.time of the last frame with danger of 5 or more; Explore songs wait 5 seconds after
        /// it. The large negative start lets exploring begin at once.
        /// </summary>
        public float lastTimeDanger = -1000;

        public List<DangerThreshold> dangerUpThresholds = new List<DangerThreshold>();

        /// <summary>
        /// Matches by asset name; SingleOrDefault returns null when nothing matches and throws if
        /// two loaded songs share the name.
        /// </summary>
        public AdaptosSong FindSong(string songName)
        {
            return songs.Where(obj => obj.name == songName).SingleOrDefault();
        }
        /// <summary>
        /// Keeps the first instance across scene loads and destroys any later duplicate, so
        /// Instance points at the surviving object.
        /// </summary>
        void Awake()
        {
            if (_instance == null)
            {
                DontDestroyOnLoad(transform);
                _instance = this;
                playingSong = null;
            }
            else
            {
                Destroy(gameObject);
            }
        }
        /// <summary>
        /// Raises every pooled source's volume linearly to 1, resuming from the first song source's
        /// current volume: from 0.4 with fadeTime 5 the loop starts at 2 and runs the remaining 3
        /// seconds. songSources must hold at least one source.
        /// </summary>
        public IEnumerator FadeIn(float fadeTime)
        {
            isFadingIn = true;
            float totalFadeTime = fadeTime;
            fadeTime = songSources[0].volume * totalFadeTime;

            while (fadeTime < totalFadeTime)
            {
                fadeTime += Time.deltaTime;
                allSources.ForEach(a => { a.volume = fadeTime / totalFadeTime; });
                yield return new WaitForEndOfFrame();
            }
            isFadingIn = false;
        }

        /// <summary>
        /// Lowers every pooled source's volume linearly to 0 over fadeTime, then stops the song so
        /// StopPlaying chooses again after 2 seconds. A fade-in that starts meanwhile cancels this
        /// and leaves the volumes where they are.
        /// </summary>
        public IEnumerator FadeOut(float fadeTime)
        {
            float totalFadeTime = fadeTime;
            isFadingOut = true;
            while (fadeTime > .0f)
            {
                if (isFadingIn)
                {
                    isFadingOut = false;
                    yield break;
                }
                fadeTime -= Time.deltaTime;
                allSources.ForEach(a => { a.volume = fadeTime / totalFadeTime; });
                yield return new WaitForEndOfFrame();
            }
            isFadingOut = false;
            StopPlayingSong(true, 2, 0);
        }
        /// <summary>
        /// Loads all song assets, derives their beat and bar timing, and starts the music clock
        /// with the first end 2 seconds ahead. Any AudioSource children are destroyed before the
        /// empty pools are created.
        /// </summary>
        void Start()
        {
            DontDestroyOnLoad(gameObject);
            songs = Resources.LoadAll<AdaptosSong>(string.Empty).ToList();
            songs.ForEach(s => { s.Refresh(); });
            startMusicTime = AudioSettings.dspTime;
            currentMusicTime = AudioSettings.dspTime - startMusicTime;
            nextEndTime = currentMusicTime + 2;
            foreach (AudioSource s in GetComponentsInChildren<AudioSource>())
            {
                Destroy(s.gameObject);
            }
            allSources = new List<AudioSource>();
            stingers = new List<AudioSource>();
            songSources = new List<AudioSource>();
            bridgesSources = new List<AudioSource>();
            switchSongOccupied = false;
            if (!Application.isPlaying) { return; }
        }

        /// <summary>
        /// Cancels any pending switch and sets the current source's reverb filter to the same fixed
        /// preset that ReverbPlayingSourcesInTempo starts from. The rest is handed to StopPlaying
        /// after skipFrames frames; nextTimeDelay becomes the gap before the next end time.
        /// </summary>
        public void StopPlayingSong(bool continueWithNewSong = true, float nextTimeDelay = 5f, int skipFrames = 0)
        {
            if (activeSwitching != null) { StopCoroutine(activeSwitching); }

            List<AudioReverbFilter> reverbs = new List<AudioReverbFilter>();
            if (current != null && current.GetComponent<AudioReverbFilter>())
            {
                reverbs.Add(current.GetComponent<AudioReverbFilter>());
            }

            reverbs.ForEach(r =>
            {
                r.dryLevel = 0;
                r.room = -1000;
                r.roomHF = -698;
                r.roomLF = 0;
                r.decayTime = 7.24f;
                r.decayHFRatio = 0.33f;
                r.reflectionsLevel = -1166;
                r.reflectionsDelay = 50f;
                r.reverbLevel = 200;
                r.reverbDelay = 0.003f;
                r.hfReference = 5000f;
                r.lfReference = 250f;
                r.diffusion = 100;
                r.density = 100;
            });
            StartCoroutine(StopPlaying(skipFrames, nextTimeDelay, continueWithNewSong));
        }
        /// <summary>
        /// Pauses every source and restores its volume to 1 so a later fade starts from full. It
        /// also resets every song's part counter, restarts the clock at zero and clears the cue
        /// points. nextEndTime then sits nextTimeDelay seconds ahead, and with continueWithNewSong
        /// the song choice runs at once with playingSong null.
        /// </summary>
        IEnumerator StopPlaying(int delayByFrames = 0, float nextTimeDelay = 0f, bool continueWithNewSong = true)
        {
            while (delayByFrames > 0)
            {
                delayByFrames--;
                yield return null;
            }
            allSources.ForEach(a =>
            {
                a.Pause();
                a.volume = 1;
            });
            songs.ForEach(s =>
            {
                s.Refresh();
            });
            startMusicTime = AudioSettings.dspTime;
            currentMusicTime = AudioSettings.dspTime - startMusicTime;
            playingSong = null;
            endTimes = new double[0];
            nextEndTime = currentMusicTime + nextTimeDelay;
            if (continueWithNewSong)
            {
                ProcessAdaptiveModel();
            }
            yield return new WaitForSeconds(7);
        }

        /// <summary>
        /// Chooses the song name for the current state and then starts, fades or leaves the music;
        /// it runs every frame from Update and also after StopPlaying.
        /// </summary>
        private void ProcessAdaptiveModel()
        {
            var pc = Assets.Code.PlayerController.Instance;

            bool newHigherDangerThreshold = false;

            // Where is lazy and Any stops at the first threshold whose Refresh returns true, so
            // thresholds after it are not refreshed that frame; with no player the danger passed
            // is 0.
            newHigherDangerThreshold = dangerUpThresholds.Where(dt => dt.Refresh(pc != null ? pc.danger : 0)).Any();
            if (pc != null && pc.danger >= 5) { lastTimeDanger = Time.time; }

            string scene = SceneManager.GetActiveScene().name;
            // Launch, loading and Halloween mode get silence; passing false keeps StopPlaying from
            // calling back into this method.
            if (scene == "Launch" || scene == "LoadingGame" || Assets.Code.GameLogic.UI.Settings.Gameplay.GM == Assets.Code.GameLogic.UI.Settings.Gameplay.Mode.Halloween)
            {
                StopPlayingSong(false, 1, 0);
                return;
            }
            string chosenSong = string.Empty;



            // Checked in order: the first menu visit plays Intro once, later menu visits play
            // Menu, a living player gets Action or Explore by class number, and a spectator gets
            // Explore for the spectated entity's class, or Explore 1 when there is none.
            if (MainMenu.isVisible && MainMenu.firstTimeInMenu)
            {
                MainMenu.firstTimeInMenu = false;
                chosenSong = "Intro";
            }
            else if (MainMenu.isVisible)
            {
                chosenSong = "Menu";
            }
            else if (pc != null && pc.CurrentLivingEntity != null)
            {
                // Action is chosen only on a frame where a threshold reports true. Explore needs
                // danger under 20 and 5 seconds since danger was last 5 or more, so with
                // lastTimeDanger 10 it waits until Time.time passes 15. If neither holds,
                // chosenSong stays empty.
                if (newHigherDangerThreshold)
                {
                    chosenSong = $"Action {pc.CurrentLivingEntity.GetClassInt()}";
                }
                else if (pc.danger < 20 && lastTimeDanger + 5f < Time.time)
                {
                    chosenSong = $"Explore {pc.CurrentLivingEntity.GetClassInt()}";
                }
            }
            else if (SpectateButton.IsSpectating)
            {
                chosenSong = $"Explore 1";

                if (SpectateController.Instance != null && SpectateController.Instance.SpectatingEntity != null)
                {
                    chosenSong = $"Explore {SpectateController.Instance.SpectatingEntity.GetClassInt()}";
                }
            }


            // If no loaded song has the chosen name, the music is left unchanged.
            bool songExists = false;
            songs.ForEach(s =>
            {
                if (s.name == chosenSong) { songExists = true; }
            });
            if (!songExists) { return; }


            // The order matters. While fading in, nothing changes. A fade-out from Action with
            // Action chosen again is reversed by FadeIn, which makes FadeOut stop, and any other
            // fade-out runs on. Going from Action to Explore fades out over 5 seconds instead of
            // switching, and FadeOut then restarts the choice.
            if (isFadingIn)
            {
                return;
            }
            else if (isFadingOut && !isFadingIn && playingSong.name.Contains("Action") && chosenSong.Contains("Action"))
            {
                StartCoroutine(FadeIn(5));
                return;
            }
            else if (isFadingOut)
            {
                return;
            }
            else if (!isFadingIn && chosenSong.Contains("Explore") && playingSong != null && playingSong.name.Contains("Action"))
            {
                StartCoroutine(FadeOut(5));
                return;
            }
            else if (playingSong == null || chosenSong != playingSong.name && chosenSong != string.Empty)
            {
                PlaySong(chosenSong);
            }
        }

        /// <summary>
        /// currentMusicTime is held at 0 while nothing plays. The re-queue fires one bar before the
        /// part ends: with barDuration 2 and nextEndTime 8 it triggers once currentMusicTime passes
        /// 6. switchSongOccupied stops it from firing again each frame until SwitchCoroutine
        /// finishes.
        /// </summary>
        void Update()
        {
            if (!Application.isPlaying) { return; }

            currentMusicTime = playingSong != null ? AudioSettings.dspTime - startMusicTime : 0;
            if (playingSong != null && currentMusicTime + playingSong.barDuration > nextEndTime && !switchSongOccupied) //Playing song
            {
                PlaySong(playingSong.name);
            }

            ProcessAdaptiveModel();



        }
        /// <summary>
        /// Records the previous song, part and marker for the bridge and part-pair lookups, then
        /// starts SwitchCoroutine. The occupied flag blocks only calls with restartIfSameSong, and
        /// an unknown name logs an error and changes nothing. With nothing playing, the clock
        /// restarts at zero.
        /// </summary>
        public void PlaySong(string songName, bool restartIfSameSong = false)
        {
            if (switchSongOccupied && restartIfSameSong) { Debug.LogWarning("Adaptos: Song switching is occupied as other query has already begun the IEnumeration process."); return; }
            if (playingSong==null)
            {
                startMusicTime = AudioSettings.dspTime;
                currentMusicTime = AudioSettings.dspTime - startMusicTime;
            }
            AdaptosSong song = FindSong(songName);
            if (song == null)
            {
                Debug.LogError($"Song {songName} not found!");
                return;
            }
            switchSongOccupied = true;
            bool isChangingSong = false;
            lastSong = playingSong;
            if (lastSong)
            {
                lastMarker = lastSong.GetPlayingPart().lastMarker;
                lastPlayingPart = playingSong.GetPlayingPart();
            }
            else
            {
                lastMarker = AdaptosTrackMarker.any;
                lastPlayingPart = null;
            }
            // Refresh resets the outgoing song's part counter so it begins from its intro next
            // time; a forced restart of the same song resets it too.
            if (song != playingSong && playingSong != null)
            {
                isChangingSong = true;
                playingSong.Refresh();
            }else if (song == playingSong && restartIfSameSong) { playingSong.Refresh(); }
            activeSwitching = SwitchCoroutine(song, isChangingSong);
            StartCoroutine(activeSwitching);
        }

        /// <summary>
        /// Reuses a non-playing source from targetList (the last one found), or instantiates
        /// sourcePrefab under this object and adds it to the list. Either way the clip is cleared,
        /// the source is stopped and it is registered in allSources.
        /// </summary>
        private AudioSource ReturnOrCreateSource(List<AudioSource> targetList)
        {
            AudioSource returnSource = null;
            foreach (AudioSource a in targetList)
            {
                if (a.isPlaying==false) { returnSource = a; }
            }
            if (returnSource == null)
            {
                returnSource = (Instantiate(sourcePrefab, transform) as GameObject).GetComponent<AudioSource>();
                targetList.Add(returnSource);
            }
            returnSource.clip = null;
            returnSource.Stop();
            allSources.Add(returnSource);
            return returnSource;
        }
        private IEnumerator FadeInStinger(float fadeInTime = 0.1f)
        {
            float totalFadeTime = fadeInTime;
            isFadingOut = true;
            while (fadeInTime < totalFadeTime)
            {
                fadeInTime += Time.deltaTime;
                songSources.ForEach(a => { a.volume = fadeInTime / totalFadeTime; });
                yield return new WaitForEndOfFrame();
            }
        }
        /// <summary>
        /// Ramps src's reverb level over beatsTilPeak beats from -10000 up to reverbTopValue; with
        /// the default 1000, halfway through it is 0.5 × 11000 − 10000 = −4500. It then holds for
        /// delay plus reverbHoldValueTime seconds before setting the filter to the preset that
        /// SwitchCoroutine gives new sources.
        /// </summary>
        private IEnumerator ReverbPlayingSourcesInTempo(AudioSource src, int beatsTilPeak=1, float delay=0f)
        {

            if (playingSong == null)
            {
                Debug.Log("Adaptos: no song is playing");
                yield return null;
            }
            List<AudioReverbFilter> reverbs = new List<AudioReverbFilter>();
            reverbs.Add(src.GetComponent<AudioReverbFilter>());
            reverbs.ForEach(r =>
            {
                r.dryLevel = 0;
                r.room = -1000;
                r.roomHF = -698;
                r.roomLF = 0;
                r.decayTime = 7.24f;
                r.decayHFRatio = 0.33f;
                r.reflectionsLevel = -1166;
                r.reflectionsDelay = 50f;
                r.reverbLevel = 200;
                r.reverbDelay = 0.003f;
                r.hfReference = 5000f;
                r.lfReference = 250f;
                r.diffusion = 100;
                r.density = 100;
            });

            float peakTime = (float)playingSong.beatDuration * beatsTilPeak;
            float time = 0f;
            while (time<peakTime)
            {
                time += Time.deltaTime;
                reverbs.ForEach(r => 
                {
                    r.reverbLevel = (time / peakTime * (10000+ reverbTopValue)) - 10000;
                });
                yield return new WaitForEndOfFrame();
            }
            float holdValuesTime = Time.time + delay + reverbHoldValueTime;
            while (Time.time < holdValuesTime)
            {
                yield return null;
            }
            // room and roomHF at -10000, the bottom of the filter's range, mute the room effect.
            reverbs.ForEach(r =>
            {
                r.dryLevel = 0;
                r.room = -10000;
                r.roomHF = -10000;
                r.roomLF = 0;
                r.decayTime = 1.0f;
                r.decayHFRatio = 1f;
                r.reflectionsLevel = -2602;
                r.reflectionsDelay = 50f;
                r.reverbLevel = 200;
                r.reverbDelay = 0.011f;
                r.hfReference = 5000f;
                r.lfReference = 250f;
                r.diffusion = 0;
                r.density = 0;
            });
        }
        /// <summary>
        /// Computes when the next part starts (nextPlayTime, in seconds from startMusicTime) and
        /// schedules it with an optional bridge and stinger, ending the old source. It then
        /// rebuilds the cue points and waits until the start time passes before releasing the
        /// occupied flag.
        /// </summary>
        private IEnumerator SwitchCoroutine(AdaptosSong song, bool isChangingSong)
        {
            AdaptosSongPart part = song.GetNextSongPart(lastSong, lastPlayingPart, songPartPairs);
            double nextPlayTime = 2;
            // With nothing playing or no cue points, the part starts 2 seconds after the clock
            // start.
            if (endTimes == null || endTimes.Length == 0 || playingSong == null || playingSongPart == null)
            {
                nextPlayTime = 2;
            }
            else
            {
                // Only cue points more than skipBarsCuePoints bars ahead count, which leaves time
                // to schedule. With more than one, the earliest is used; with exactly one, the
                // part's end.
                var endt = endTimes.Where(f => f > currentMusicTime+playingSong.barDuration*playingSongPart.skipBarsCuePoints);
                if (endt.Any())
                {
                    if (endt.Count() > 1)
                    {
                        nextPlayTime = endt.Min();
                    }
                    else
                    {
                        nextPlayTime = nextEndTime;
                    }
                }
            }
            // Continuing the same song, or entering a fromLastEnd part from a song without
            // overrideSwitchOnBar, waits for the end of the current part. A switch between two
            // different Explore songs is exempt and keeps the earlier cue.
            if ((!isChangingSong || (part.enterZone == EnterZone.fromLastEnd && playingSong != null && !playingSong.overrideSwitchOnBar)) && !(song.name.Contains("Explore") && lastSong != null && lastSong.name.Contains("Explore") && song != lastSong))
            {
                nextPlayTime = nextEndTime;
            }
            // Captured before current is replaced, so the old source can get its reverb swell and
            // be ended at the cue.
            AudioSource lastPlayingSource = null;
            if (current != null && current.isPlaying)
            {
                lastPlayingSource = current.GetComponent<AudioSource>();
            }
            playingSong = song;
            playingSongPart = part;
            current = ReturnOrCreateSource(songSources);
            current.Stop();
            List<AdaptosBridge> possibleBridges = new List<AdaptosBridge>();
            if (isChangingSong)
            {
                // Bridges are tried for every marker the new part offers, and one match is picked
                // at random.
                List<AdaptosTrackMarker> possibleMarkers = part.GetPossibleTrackMarkers();
                foreach (var m in possibleMarkers)
                {
                    AdaptosBridge bb = bridges.TryGetBridge(lastSong, lastMarker, playingSong, m, lastPlayingPart, playingSongPart);
                    if (bb != null) { possibleBridges.Add(bb); }
                }
            }
            else { lastMarker = AdaptosTrackMarker.any; }
            // When switching songs, prefers a variation of the new part whose marker matches the
            // previous part's marker; within the same song any variation may be chosen.
            current.clip = part.GetAudioClip(lastMarker);
            AdaptosBridge bridge = null;
            if (lastSong && lastPlayingPart &&  possibleBridges != null && possibleBridges.Count > 0)
            {
                bridge = possibleBridges[Random.Range(0, possibleBridges.Count)];
            }
            double bridgeDelay = 0;

            double bridgePrecountDelayPenalty=0;
            if (bridge != null)
            {
                bridgeDelay = bridge.GetLengthInSeconds();


                // If the bridge's precount plus 0.2 s no longer fits before the cue, the start
                // moves later by the old song's cue spacing. With 0.5 s left, a 1 s precount and 2
                // s spacing, it moves once, to 2.5 s.
                double timeLeftWithoutBridge = nextPlayTime + startMusicTime - AudioSettings.dspTime;
                while (timeLeftWithoutBridge+bridgePrecountDelayPenalty < bridge.GetPrecountInSeconds() + 0.2f)
                {
                    bridgePrecountDelayPenalty += lastSong.barDuration*lastPlayingPart.skipBarsCuePoints;
                }


                AudioSource br = ReturnOrCreateSource(bridgesSources);
                br.clip = bridge.GetBridgeClip();
                br.outputAudioMixerGroup = bridge.targetMixerGroup;
                // The bridge starts its precount before the cue, and the new part starts after the
                // bridge's full length.
                br.PlayScheduled(nextPlayTime + startMusicTime + bridgePrecountDelayPenalty - bridge.GetPrecountInSeconds());
            }
            // When switching songs at a cue other than the part end, the old source gets a
            // two-beat reverb swell held until about the cut plus reverbHoldValueTime. It is
            // scheduled to stop at the cue, after any precount shift.
            if (lastPlayingSource != null && lastPlayingSource.isPlaying && isChangingSong && nextPlayTime != nextEndTime) { StartCoroutine(ReverbPlayingSourcesInTempo(lastPlayingSource, 2, (float)(nextPlayTime + startMusicTime + bridgePrecountDelayPenalty - AudioSettings.dspTime - (lastSong.beatDuration * 2)))); lastPlayingSource.SetScheduledEndTime(nextPlayTime + startMusicTime + bridgePrecountDelayPenalty); }
            if (playingSong != null && playingSong.GetPlayingPart() != null)
            {
                // GetPlayingPart returns part here, which GetNextSongPart just recorded, so the
                // stinger comes from the new part's lists.
                AdaptosStinger stinger = playingSong.GetPlayingPart().GetStinger(part);
                if (stinger != null)
                {
                    // advance is a fraction of a whole note: at beatDuration 0.5, an advance of
                    // 1/4 gives 0.5 × 4 × 1 / 4 = 0.5 s before the cue. The stinger is skipped
                    // when less time than that remains.
                    double stingerAdvance = playingSong.beatDuration * 4 * stinger.advance.x / stinger.advance.y;
                    if (nextPlayTime - currentMusicTime > stingerAdvance)
                    {
                        AudioSource stgr = ReturnOrCreateSource(stingers);
                        stgr.clip = stinger.clip;
                        stgr.volume = 1;
                        stgr.priority = 0;
                        stgr.outputAudioMixerGroup = stinger.stingerGroup;
                        stgr.PlayScheduled(nextPlayTime+startMusicTime - stingerAdvance + bridgePrecountDelayPenalty);
                    }
                }
            }
            current.outputAudioMixerGroup = part.mixerGroup;
            current.PlayScheduled(nextPlayTime + startMusicTime+bridgeDelay + bridgePrecountDelayPenalty);
            // New sources get the preset that ReverbPlayingSourcesInTempo ends with; sourcePrefab
            // must carry an AudioReverbFilter.
            AudioReverbFilter r = current.GetComponent<AudioReverbFilter>();
            r.dryLevel = 0;
            r.room = -10000;
            r.roomHF = -10000;
            r.roomLF = 0;
            r.decayTime = 1.0f;
            r.decayHFRatio = 1f;
            r.reflectionsLevel = -2602;
            r.reflectionsDelay = 50f;
            r.reverbLevel = 200;
            r.reverbDelay = 0.011f;
            r.hfReference = 5000f;
            r.lfReference = 250f;
            r.diffusion = 0;
            r.density = 0;

            // Places one cue every skipBarsCuePoints bars, after any bridge: at 120 bpm in 4/4,
            // barsLength 4 and skip 2 give cues at +4 and +8 s, and nextEndTime at +8. Integer
            // division drops leftover bars from the cue list but not from nextEndTime.
            endTimes = new double[part.barsLength/part.skipBarsCuePoints];
            for (int i = 0; i < part.barsLength / part.skipBarsCuePoints; i++)
            {
                endTimes[i] = nextPlayTime + bridgeDelay + bridgePrecountDelayPenalty + (60.0F / song.bpm) * song.measure.x * (float)song.measure.y / 4d * (i + 1) * part.skipBarsCuePoints;
            }
            nextEndTime = nextPlayTime + bridgeDelay + bridgePrecountDelayPenalty + (60.0F / song.bpm) * song.measure.x * (float)song.measure.y / 4d * part.barsLength;
            while (AudioSettings.dspTime < startMusicTime + nextPlayTime)
            {
                yield return null;
            }
            activeSwitching = null;
            switchSongOccupied = false;
        }
    }
}

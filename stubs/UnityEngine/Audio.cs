// Stands in for UnityEngine.AudioSource, AudioClip, AudioListener, AudioReverbFilter, AudioSettings and
// AudioRolloffMode. No sound is made: a source keeps its settings and knows, from AudioSettings.dspTime, whether its
// clip is still playing (it ends clip.length / pitch seconds after it starts, unless it loops or is stopped first).
// AudioClip is a placeholder: prefab JSON names it, and its "length" field (seconds) may be set in a
// {"asset":"UnityEngine.AudioClip"} resource.
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic,
        Linear,
        Custom
    }

    public class AudioClip : Object
    {
        public float length = 1f;
    }

    public static class AudioSettings
    {
        public static double dspTime
        {
            get { return Time.time; }
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public AudioMixerGroup outputAudioMixerGroup;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public float spatialBlend;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public float dopplerLevel = 1f;
        public int priority = 128;
        public AudioRolloffMode rolloffMode;

        [NonSerialized] private bool _started;
        [NonSerialized] private bool _paused;
        [NonSerialized] private double _start;
        [NonSerialized] private double _end = double.PositiveInfinity;

        public bool isPlaying
        {
            get
            {
                return _started && !_paused && enabled && gameObject.activeInHierarchy
                    && AudioSettings.dspTime < EndTime;
            }
        }

        private double EndTime
        {
            get
            {
                if (clip == null)
                {
                    return _start;
                }
                if (loop || pitch == 0f)
                {
                    return _end;
                }
                return Math.Min(_end, _start + clip.length / Math.Abs(pitch));
            }
        }

        public void Play()
        {
            PlayScheduled(AudioSettings.dspTime);
        }

        public void PlayScheduled(double time)
        {
            _started = clip != null;
            _paused = false;
            _start = time;
            _end = double.PositiveInfinity;
        }

        public void SetScheduledEndTime(double time)
        {
            _end = time;
        }

        public void Pause()
        {
            _paused = true;
        }

        public void Stop()
        {
            _started = false;
            _paused = false;
        }
    }

    public class AudioListener : Behaviour
    {
    }

    public class AudioReverbFilter : Behaviour
    {
        public float dryLevel;
        public float room = -10000f;
        public float roomHF;
        public float roomLF;
        public float decayTime = 1f;
        public float decayHFRatio = 0.5f;
        public float reflectionsLevel = -10000f;
        public float reflectionsDelay;
        public float reverbLevel;
        public float reverbDelay = 0.04f;
        public float hfReference = 5000f;
        public float lfReference = 250f;
        public float diffusion = 100f;
        public float density = 100f;
    }
}

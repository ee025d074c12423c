using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace Assets.Code.GameLogic.Audio
{
    public class Audiomanager : Monosingleton<Audiomanager>
    {
        public List<AudioClip> Clips = new List<AudioClip>();
        public AudioMixer Mixer;
        public MusicPlayer Music { get; private set; }

        public static float MusicVolume
        {
            get { return PlayerPrefs.GetFloat("Audio/MusicVolume", 0.75f); }
            set { PlayerPrefs.SetFloat("Audio/MusicVolume", value); }
        }

        public static float SoundVolume
        {
            get { return PlayerPrefs.GetFloat("Audio/SoundVolume", 0.75f); }
            set { PlayerPrefs.SetFloat("Audio/SoundVolume", value); }
        }

        protected override void Awake()
        {
            base.Awake();
            Music = new MusicPlayer { Owner = this, Source = gameObject.AddComponent<AudioSource>() };
        }

        public bool ContainsClip(string clipName)
        {
            return FindClip(clipName) != null;
        }

        public AudioMixerGroup FindMixerGroup(string groupName)
        {
            return Mixer == null ? null : Mixer.FindMatchingGroups(groupName).FirstOrDefault();
        }

        public void TransitionTo(string snapshotName)
        {
            var snapshot = Mixer == null ? null : Mixer.FindSnapshot(snapshotName);
            if (snapshot != null) snapshot.TransitionTo(1f);
        }

        public AudioSoundEffect PlaySoundEffect(string clipName, float volume = 1f, bool loop = false)
        {
            return Play(clipName, Vector3.zero, false, volume, loop, null, 0f);
        }

        public AudioSoundEffect PlaySoundEffect(string clipName, Vector3 position, float volume = 1f, bool loop = false, bool randomPitch = false)
        {
            return Play(clipName, position, true, volume, loop, null, randomPitch ? 0.1f : 0f);
        }

        public AudioSoundEffect PlaySoundEffectMixer(string clipName, Vector3 position, float volume = 1f, bool loop = false, string groupName = null, float pitchRandomness = 0f)
        {
            return Play(clipName, position, true, volume, loop, groupName, pitchRandomness);
        }

        public AudioSoundEffect PlaySoundEffectMixer(string clipName, float volume, bool loop, string groupName, float pitchRandomness = 0f)
        {
            return Play(clipName, Vector3.zero, false, volume, loop, groupName, pitchRandomness);
        }

        public AudioSoundEffect PlaySoundEffectMixer(string clipName, float volume, string groupName, float pitchRandomness = 0f)
        {
            return Play(clipName, Vector3.zero, false, volume, false, groupName, pitchRandomness);
        }

        private AudioClip FindClip(string clipName)
        {
            return Clips.FirstOrDefault(c => c != null && c.name == clipName);
        }

        private AudioSoundEffect Play(string clipName, Vector3 position, bool spatial, float volume, bool loop, string groupName, float pitchRandomness)
        {
            var clip = FindClip(clipName);
            if (clip == null) Debug.LogWarning("Sound effect not found: " + clipName);

            var go = new GameObject("SoundEffect " + clipName);
            go.transform.position = position;
            var effect = go.AddComponent<AudioSoundEffect>();
            var source = effect.AudioSource;
            source.clip = clip;
            source.loop = loop;
            source.spatialBlend = spatial ? 1f : 0f;
            if (groupName != null) source.outputAudioMixerGroup = FindMixerGroup(groupName);
            effect.volume = volume;
            effect.Pitch = 1f + Random.Range(-pitchRandomness, pitchRandomness);
            source.Play();
            return effect;
        }

        public class MusicPlayer
        {
            public AudioSource Source;
            public Audiomanager Owner;

            public void Play(string songName, float fadeSeconds, bool loop)
            {
                Source.clip = Owner.FindClip(songName);
                Source.loop = loop;
                Source.Play();
                Owner.StopAllCoroutines();
                Owner.StartCoroutine(FadeIn(fadeSeconds));
            }

            private IEnumerator FadeIn(float seconds)
            {
                for (float t = 0; t < seconds; t += Time.unscaledDeltaTime)
                {
                    Source.volume = MusicVolume * t / seconds;
                    yield return null;
                }
                Source.volume = MusicVolume;
            }
        }
    }
}

using UnityEngine;

namespace Assets.Code.GameLogic.Audio
{
    // A sound effect playing at a place; it removes itself when its clip has ended.
    public class AudioSoundEffect : MonoBehaviour
    {
        private AudioSource _source;
        private float _volume = 1f;

        public AudioSource AudioSource
        {
            get
            {
                if (_source == null) _source = gameObject.AddComponent<AudioSource>();
                return _source;
            }
        }

        public float volume
        {
            get { return _volume; }
            set
            {
                _volume = value;
                AudioSource.volume = value * Audiomanager.SoundVolume;
            }
        }

        public float Pitch
        {
            get { return AudioSource.pitch; }
            set { AudioSource.pitch = value; }
        }

        public float maxDistance
        {
            get { return AudioSource.maxDistance; }
            set { AudioSource.maxDistance = value; }
        }

        void Update()
        {
            if (!AudioSource.isPlaying) Destroy(gameObject);
        }
    }
}

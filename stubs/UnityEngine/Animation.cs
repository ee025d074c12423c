// Stands in for UnityEngine.Animation, AnimationState, AnimationClip, WrapMode and PlayMode. The clips are blank: while
// a state plays, each frame between Update and LateUpdate puts the bones of the skinned meshes under the Animation back
// at the pose they had when first sampled, as a clip writes the bones it animates. The states hold what the game sets
// (speed, weight, layer, mixing transforms) and a state's time runs from Time.time while it is enabled; a clip that
// does not loop stops at its end. The states come from the serialized "clips" list (clip names in prefab JSON) and the
// default "clip" (else the first of "clips"). A clip placeholder lasts "length" seconds (1 s unless its resource says
// otherwise).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }

    public class AnimationClip : Object
    {
        public float length = 1f;
        public WrapMode wrapMode;
    }

    public class AnimationState
    {
        private readonly List<Transform> _mixing = new List<Transform>();
        private bool _enabled;
        private float _time;
        private float _anchor;
        private float _speed = 1f;

        public readonly AnimationClip clip;
        public readonly string name;
        public float weight;
        public int layer;
        public WrapMode wrapMode;

        internal AnimationState(AnimationClip clip, string name, WrapMode wrapMode)
        {
            this.clip = clip;
            this.name = name;
            this.wrapMode = wrapMode != WrapMode.Default ? wrapMode : clip.wrapMode;
        }

        public float length
        {
            get { return clip.length; }
        }

        public float speed
        {
            get { return _speed; }
            set
            {
                Advance();
                _speed = value;
            }
        }

        public float time
        {
            get
            {
                Advance();
                return _time;
            }
            set
            {
                Advance();
                _time = value;
            }
        }

        public bool enabled
        {
            get
            {
                Advance();
                return _enabled;
            }
            set
            {
                Advance();
                _enabled = value;
            }
        }

        public void AddMixingTransform(Transform mix, bool recursive = true)
        {
            _mixing.Add(mix);
        }

        internal void Rewind()
        {
            Advance();
            _enabled = false;
            _time = 0f;
        }

        private void Advance()
        {
            float now = Time.time;
            if (_enabled)
            {
                _time += (now - _anchor) * _speed;
                bool once = wrapMode == WrapMode.Once || wrapMode == WrapMode.Default;
                if (once && (_time >= length || _time < 0f))
                {
                    _enabled = false;
                    _time = 0f;
                }
            }
            _anchor = now;
        }
    }

    public class Animation : Behaviour, IEnumerable
    {
        [SerializeField] private AnimationClip[] clips = new AnimationClip[0];
        internal static readonly HashSet<Animation> Registry = new HashSet<Animation>(ReferenceEqualityComparer.Instance);
        [NonSerialized] private List<AnimationState> _states;
        [NonSerialized] private Dictionary<Transform, Quaternion> _restPose;

        [SerializeField] private AnimationClip defaultClip;

        public WrapMode wrapMode;

        public AnimationClip clip
        {
            get { return defaultClip != null ? defaultClip : clips.Length > 0 ? clips[0] : null; }
            set { defaultClip = value; }
        }

        private List<AnimationState> States
        {
            get
            {
                if (_states == null)
                {
                    _states = new List<AnimationState>();
                    if (clip != null)
                    {
                        _states.Add(new AnimationState(clip, clip.name, wrapMode));
                    }
                    foreach (var c in clips)
                    {
                        if (c != null && Find(c.name) == null)
                        {
                            _states.Add(new AnimationState(c, c.name, wrapMode));
                        }
                    }
                }
                return _states;
            }
        }

        public AnimationState this[string name]
        {
            get { return Find(name); }
        }

        public bool isPlaying
        {
            get { return States.Exists(s => s.enabled); }
        }

        private AnimationState Find(string name)
        {
            return States.Find(s => s.name == name);
        }

        public IEnumerator GetEnumerator()
        {
            return States.GetEnumerator();
        }

        public AnimationClip GetClip(string name)
        {
            AnimationState state = Find(name);
            return state != null ? state.clip : null;
        }

        public bool IsPlaying(string name)
        {
            AnimationState state = Find(name);
            return state != null && state.enabled;
        }

        public bool Play()
        {
            return clip != null && Play(clip.name);
        }

        public bool Play(string name)
        {
            return PlayState(name, PlayMode.StopSameLayer);
        }

        public void CrossFade(string name, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer)
        {
            PlayState(name, mode);
        }

        public void Blend(string name, float targetWeight = 1f, float fadeLength = 0.3f)
        {
            AnimationState state = Find(name);
            if (state == null)
            {
                Debug.LogWarning("The animation state " + name + " could not be played because it couldn't be found!");
                return;
            }
            state.weight = targetWeight;
            state.enabled = true;
        }

        public void Stop()
        {
            foreach (var s in States)
            {
                s.Rewind();
                s.weight = 0f;
            }
        }

        public void Sample()
        {
            if (_restPose == null)
            {
                _restPose = new Dictionary<Transform, Quaternion>();
                foreach (SkinnedMeshRenderer skin in GetComponentsInChildren<SkinnedMeshRenderer>(true))
                {
                    foreach (Transform bone in skin.bones)
                    {
                        if (bone != null)
                        {
                            _restPose[bone] = bone.localRotation;
                        }
                    }
                }
            }
            foreach (var pose in _restPose)
            {
                pose.Key.localRotation = pose.Value;
            }
        }

        internal override void Refresh()
        {
            if (go.live)
            {
                Registry.Add(this);
            }
        }

        internal static void SampleAll()
        {
            Registry.RemoveWhere(a => a.destroyed);
            foreach (Animation a in Registry)
            {
                if (a.enabled && a.gameObject.activeInHierarchy && a.isPlaying)
                {
                    a.Sample();
                }
            }
        }

        private bool PlayState(string name, PlayMode mode)
        {
            AnimationState state = Find(name);
            if (state == null)
            {
                Debug.LogWarning("The animation state " + name + " could not be played because it couldn't be found!");
                return false;
            }
            foreach (var s in States)
            {
                if (s != state && (mode == PlayMode.StopAll || s.layer == state.layer))
                {
                    s.Rewind();
                    s.weight = 0f;
                }
            }
            state.weight = 1f;
            state.enabled = true;
            return true;
        }
    }
}

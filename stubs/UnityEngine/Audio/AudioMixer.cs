// Stands in for UnityEngine.Audio.AudioMixer, AudioMixerGroup and AudioMixerSnapshot: no mixing is done. A mixer is a
// placeholder asset whose groups and snapshots are named in its resource, e.g.
//   {"asset":"UnityEngine.Audio.AudioMixer", "fields":{"groups":["Master","swim_big"], "snapshots":["Snapshot"]}}
// A snapshot's TransitionTo makes it the mixer's current snapshot.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        [SerializeField] private string[] groups = new string[0];
        [SerializeField] private string[] snapshots = new string[0];
        private List<AudioMixerGroup> _groups;
        private List<AudioMixerSnapshot> _snapshots;

        internal AudioMixerSnapshot CurrentSnapshot { get; set; }

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            if (_groups == null)
            {
                _groups = new List<AudioMixerGroup>();
                foreach (string groupName in groups)
                {
                    _groups.Add(new AudioMixerGroup { name = groupName, audioMixer = this });
                }
            }
            return _groups.FindAll(g => g.name.Contains(subPath)).ToArray();
        }

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            if (_snapshots == null)
            {
                _snapshots = new List<AudioMixerSnapshot>();
                foreach (string snapshotName in snapshots)
                {
                    _snapshots.Add(new AudioMixerSnapshot { name = snapshotName, audioMixer = this });
                }
            }
            return _snapshots.Find(s => s.name == name);
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; internal set; }

        public void TransitionTo(float timeToReach)
        {
            audioMixer.CurrentSnapshot = this;
        }
    }
}

using System;
using UnityEngine;

namespace DRAVOVIA.Adaptos
{
    [Serializable]
    public class DangerThreshold
    {
        public float threshold = 20;
        public float cooldown = 10;

        private bool _above;
        private float _lastCrossed = float.MinValue;

        public bool Refresh(float danger)
        {
            bool above = danger >= threshold;
            bool crossed = above && !_above && Time.time - _lastCrossed >= cooldown;
            _above = above;
            if (crossed)
            {
                _lastCrossed = Time.time;
            }
            return crossed;
        }
    }
}

// Stands in for FIMSpace's TailAnimator2: holds the tail settings the game sets; no bones are animated.
using UnityEngine;

namespace FIMSpace.FTail
{
    public class TailAnimator2 : MonoBehaviour
    {
        public enum EFDeltaType
        {
            DeltaTime,
            UnscaledDeltaTime
        }

        public EFDeltaType DeltaType = EFDeltaType.DeltaTime;
        public float TailAnimatorAmount = 1f;
        public float MaxStretching = 0.1f;
        public bool UseMaxDistance;
        public bool UseWaving = true;
    }
}

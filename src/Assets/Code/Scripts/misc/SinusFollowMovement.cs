/*
 * Rotates every Transform returned by GetComponentsInChildren, including this object's own, around
 * Y following a sine wave while visualize is set, and zeroes their local rotations otherwise.
 * Because of ExecuteInEditMode this also runs in the editor. OnValidate rebuilds the list and the
 * running offsets whenever inspector values change.
 */
using UnityEngine;


namespace Assets.Code.Scripts.misc
{
    [ExecuteInEditMode]
    public class SinusFollowMovement : MonoBehaviour
    {
        public float frequency = 3.14f;
        public float width = 0.5f;
        public float lenght = 1;
        public float Progress = 0.1f;
        public float FullOffset = 0.1f;

        public bool visualize;

        public Transform[] children;
        public float[] childrenOffset;

        void OnValidate()
        {
            // Index 0 is this object's own Transform, so its offset stays 0.
            children = GetComponentsInChildren<Transform>();
            childrenOffset = new float[children.Length];
            // Running sum of each child's local distance from its parent: local offsets of length
            // 1 and 0.5 give 0, 1, 1.5.
            for(int i = 1; i < children.Length;i++)
            {
                childrenOffset[i] = (childrenOffset[i - 1] + children[i].transform.localPosition.magnitude);
            }
        }

        void Update()
        {
            if(visualize)
            {
                var dist = 0f;
                // Entry i samples the wave at i + 1, relative to the parent's rotation, so this
                // object needs a parent; with frequency 3.14, Progress 0.1 and width 0.5 the first
                // angle is sin(3.24) × 0.5 degrees.
                for(int i = 0;i < children.Length;i ++)
                {
                    dist += 1;
                    children[i].rotation = transform.parent.rotation * Quaternion.Euler(0, Sin(dist), 0);
                }
            }
            else
            {
                for (int i = 0; i < children.Length; i++)
                {
                    children[i].localRotation = Quaternion.Euler(0, 0, 0);
                }
            }
        }

        float Sin(float totalDistance)
        {
            // The result is used as an angle in degrees; Progress shifts the phase.
            return (Mathf.Sin(totalDistance*frequency + Progress))*width;
        }

        float Cos(float totalDistance)
        {
            return (Mathf.Cos(totalDistance*frequency + Progress))*width;
        }

        void OnDrawGizmos()
        {

        }
    }

}

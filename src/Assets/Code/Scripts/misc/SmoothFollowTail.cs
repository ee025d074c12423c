/*
 * Makes the first child trail this object like a tail segment. On enable the child is moved up to
 * this object's parent, so it no longer follows this object's transform. Update then pulls it back
 * when their rotations differ by more than MaxAngle, or otherwise holds it at its recorded
 * distance. On disable it is reattached with its recorded local pose.
 */
using System;
using UnityEngine;

namespace Assets.Code.Scripts.misc
{
    [ExecuteInEditMode]
    public class SmoothFollowTail : MonoBehaviour
    {
        /// <summary>
        /// Captured once in Start and serialized, so the rest pose survives the edit-mode
        /// reparenting.
        /// </summary>
        [SerializeField] private Quaternion _defaultRotation;
        [SerializeField] private Vector3 _defaultPosition;
        [SerializeField] private float _defaultDistance;

        private Transform _child;
        
        public float MaxAngle = 15f;
        public Vector3 RotateAxis = new Vector3(0, 0, 1);

        void Start()
        {
            // Unity calls OnEnable before Start, and OnEnable may already have run Start; this
            // guard keeps the pose from being recaptured in the detached state.
            if (_child != null) return;
            _child = transform.GetChild(0);
            _defaultRotation = _child.localRotation;
            _defaultPosition = _child.localPosition;
            _defaultDistance = _child.localPosition.magnitude;
        }

        void OnEnable()
        {
            if (_child == null) Start();
            // Afterwards child and this object share a parent, so their local positions and
            // rotations are in the same space and Update compares them directly.
            _child.transform.parent = transform.parent;
        }

        void OnDisable()
        {
            _child.transform.parent = transform;
            _child.transform.localPosition = _defaultPosition;
            _child.transform.localRotation = _defaultRotation;
        }

        void Update()
        {
            var currPos = transform.localPosition;
            var currrot = transform.localRotation;
            
            var childRot = _child.localRotation;
            var childPos = _child.localPosition;

            var targetPostion = transform.localPosition + _defaultRotation*_defaultPosition;

            var angle = Quaternion.Angle(_child.localRotation, currrot);
            Debug.Log("angle: "+ angle);
            // With MaxAngle 15 and a 20° gap, the rest offset is rotated from the child's rotation
            // 5° toward this one and placed from currPos; only the child's position changes.
            if (angle > MaxAngle)
            {
                _child.localPosition = currPos + Quaternion.RotateTowards(childRot, currrot, angle - MaxAngle) *_defaultPosition;
                
            }
            else if (Math.Abs(Vector3.Distance(currPos, childPos) - _defaultDistance) > 0.01f)
            {
                // Otherwise keeps the child at _defaultDistance along its current direction from
                // this object, allowing 0.01 of slack.
                _child.localPosition = currPos + ((childPos - currPos).normalized*_defaultDistance);
            }
        }

        void OnDrawGizmos()
        {
            Gizmos.color = new Color(1f, 0.7f, 0f);
            // Draws the rest offset in world space.
            Gizmos.DrawLine(transform.position, transform.position + transform.rotation * _defaultRotation*_defaultPosition);
        }
    }
}

// Stand-in for UnityEngine.Joint, HingeJoint, SpringJoint, CharacterJoint, JointSpring and JointLimits: joints hold
// their settings; Physics.Simulate pulls the anchors together (rigidly, or by the spring) and breaks a joint whose
// force exceeds breakForce, sending OnJointBreak.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct JointSpring
    {
        public float spring;
        public float damper;
        public float targetPosition;
    }

    [Serializable]
    public struct JointLimits
    {
        public float min;
        public float max;
        public float bounciness;
    }

    [RequireComponent(typeof(Rigidbody))]
    public class Joint : Component
    {
        internal static readonly HashSet<Joint> Registry = new HashSet<Joint>(ReferenceEqualityComparer.Instance);

        public Rigidbody connectedBody;
        public Vector3 anchor;
        public Vector3 connectedAnchor;
        public bool autoConfigureConnectedAnchor = true;
        public Vector3 axis = Vector3.right;
        public float breakForce = float.PositiveInfinity;
        public float breakTorque = float.PositiveInfinity;
        public bool enableCollision;
        public bool enablePreprocessing = true;
        private bool _configured;
        private Rigidbody _configuredBody;

        public Joint()
        {
            Registry.Add(this);
        }

        internal override void Refresh()
        {
            Registry.Add(this);
        }

        internal Vector3 WorldAnchor
        {
            get { return transform.TransformPoint(anchor); }
        }

        internal Vector3 WorldConnectedAnchor
        {
            get
            {
                if (!_configured || !ReferenceEquals(_configuredBody, connectedBody))
                {
                    _configured = true;
                    _configuredBody = connectedBody;
                    if (autoConfigureConnectedAnchor)
                    {
                        Vector3 a = WorldAnchor;
                        connectedAnchor = connectedBody != null ? connectedBody.transform.InverseTransformPoint(a) : a;
                    }
                }
                return connectedBody != null ? connectedBody.transform.TransformPoint(connectedAnchor) : connectedAnchor;
            }
        }

        // Returns the force the joint applied this step, after changing the bodies' velocities.
        internal virtual float Solve(Rigidbody own, float dt)
        {
            Vector3 error = WorldConnectedAnchor - WorldAnchor;
            float wa = own.InverseMass;
            float wb = connectedBody != null ? connectedBody.InverseMass : 0f;
            if (wa + wb <= 0f)
            {
                return 0f;
            }
            Vector3 vb = connectedBody != null ? connectedBody.Velocity : Vector3.zero;
            Vector3 rel = vb - own.Velocity;
            Vector3 impulse = (error * (0.5f / dt) * -1f - rel) / (wa + wb);
            Apply(own, impulse, wa, wb);
            return impulse.magnitude / dt;
        }

        internal void Apply(Rigidbody own, Vector3 impulse, float wa, float wb)
        {
            own.Velocity -= impulse * wa;
            if (connectedBody != null && wb > 0f)
            {
                connectedBody.Velocity += impulse * wb;
            }
        }
    }

    public class HingeJoint : Joint
    {
        public JointSpring spring;
        public bool useSpring;
        public JointLimits limits;
        public bool useLimits;
    }

    public class CharacterJoint : Joint
    {
    }

    public class SpringJoint : Joint
    {
        public float spring = 10f;
        public float damper = 0.2f;
        public float minDistance;
        public float maxDistance;
        public float tolerance = 0.025f;

        internal override float Solve(Rigidbody own, float dt)
        {
            Vector3 delta = WorldConnectedAnchor - WorldAnchor;
            float dist = delta.magnitude;
            float wa = own.InverseMass;
            float wb = connectedBody != null ? connectedBody.InverseMass : 0f;
            if (wa + wb <= 0f || dist < 1e-6f)
            {
                return 0f;
            }
            Vector3 n = delta / dist;
            float stretch = dist > maxDistance + tolerance ? dist - maxDistance : dist < minDistance - tolerance ? dist - minDistance : 0f;
            Vector3 vb = connectedBody != null ? connectedBody.Velocity : Vector3.zero;
            float closing = Vector3.Dot(vb - own.Velocity, n);
            float force = stretch != 0f ? spring * stretch + damper * closing : 0f;
            Vector3 impulse = n * (-force * dt);
            Apply(own, impulse, wa, wb);
            return MathF.Abs(force);
        }
    }
}

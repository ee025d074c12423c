// Stand-in for UnityEngine.Rigidbody with ForceMode, RigidbodyInterpolation and CollisionDetectionMode: a body whose
// forces, velocity, drag and gravity are integrated into its Transform by Physics.Simulate each fixed step.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1,
        Extrapolate = 2
    }

    public enum CollisionDetectionMode
    {
        Discrete = 0,
        Continuous = 1,
        ContinuousDynamic = 2
    }

    public class Rigidbody : Component
    {
        internal static readonly HashSet<Rigidbody> Registry = new HashSet<Rigidbody>(ReferenceEqualityComparer.Instance);

        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;
        public bool detectCollisions = true;
        internal float maxAngularVelocity = 7f;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;

        private Vector3 _velocity;
        private Vector3 _angularVelocity;
        internal Vector3 accel;
        internal Vector3 deltaV;
        internal Vector3 angularAccel;
        internal Vector3 deltaW;
        internal Quaternion? pendingRotation;
        internal bool sleeping;
        internal int stillSteps;

        public Rigidbody()
        {
            Registry.Add(this);
        }

        internal override void Refresh()
        {
            Registry.Add(this);
        }

        public Vector3 velocity
        {
            get { return _velocity; }
            set
            {
                _velocity = value;
                WakeUp();
            }
        }

        public Vector3 angularVelocity
        {
            get { return _angularVelocity; }
            set
            {
                _angularVelocity = value;
                WakeUp();
            }
        }

        internal Vector3 Velocity
        {
            get { return _velocity; }
            set { _velocity = value; }
        }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        internal float InverseMass
        {
            get { return isKinematic || mass <= 0f ? 0f : 1f / mass; }
        }

        internal float Inertia
        {
            get
            {
                float r = 0.5f;
                Collider c = GetComponent<Collider>();
                if (c != null)
                {
                    r = MathF.Max(0.05f, Collider.MaxAbs(c.WorldBounds().extents));
                }
                return MathF.Max(mass * 0.4f * r * r, 1e-4f);
            }
        }

        public bool IsSleeping()
        {
            return sleeping;
        }

        internal void WakeUp()
        {
            sleeping = false;
            stillSteps = 0;
        }

        public void MoveRotation(Quaternion rot)
        {
            pendingRotation = rot;
            WakeUp();
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic)
            {
                return;
            }
            switch (mode)
            {
                case ForceMode.Force: accel += force / mass; break;
                case ForceMode.Acceleration: accel += force; break;
                case ForceMode.Impulse: deltaV += force / mass; break;
                default: deltaV += force; break;
            }
            WakeUp();
        }

        public void AddForce(Vector3 force)
        {
            AddForce(force, ForceMode.Force);
        }

        public void AddForce(float x, float y, float z)
        {
            AddForce(new Vector3(x, y, z), ForceMode.Force);
        }

        public void AddRelativeForce(Vector3 force, ForceMode mode)
        {
            AddForce(transform.rotation * force, mode);
        }

        public void AddRelativeForce(Vector3 force)
        {
            AddRelativeForce(force, ForceMode.Force);
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - transform.position, force), mode);
        }

        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            if (isKinematic)
            {
                return;
            }
            switch (mode)
            {
                case ForceMode.Force: angularAccel += torque / Inertia; break;
                case ForceMode.Acceleration: angularAccel += torque; break;
                case ForceMode.Impulse: deltaW += torque / Inertia; break;
                default: deltaW += torque; break;
            }
            WakeUp();
        }

        public void AddTorque(Vector3 torque)
        {
            AddTorque(torque, ForceMode.Force);
        }

        public void AddTorque(float x, float y, float z)
        {
            AddTorque(new Vector3(x, y, z), ForceMode.Force);
        }

        public void AddRelativeTorque(float x, float y, float z, ForceMode mode)
        {
            AddTorque(transform.rotation * new Vector3(x, y, z), mode);
        }

        internal void Integrate(float dt)
        {
            if (pendingRotation.HasValue)
            {
                transform.rotation = pendingRotation.Value;
                pendingRotation = null;
            }
            if (isKinematic)
            {
                _velocity = Vector3.zero;
                _angularVelocity = Vector3.zero;
                ClearForces();
                return;
            }
            if (sleeping)
            {
                ClearForces();
                return;
            }
            Vector3 v = _velocity + accel * dt + deltaV;
            if (useGravity)
            {
                v += Physics.gravity * dt;
            }
            v *= MathF.Max(0f, 1f - drag * dt);
            Vector3 w = _angularVelocity + angularAccel * dt + deltaW;
            w *= MathF.Max(0f, 1f - angularDrag * dt);
            if (w.magnitude > maxAngularVelocity)
            {
                w = w.normalized * maxAngularVelocity;
            }
            _velocity = v;
            _angularVelocity = w;
            ClearForces();
        }

        internal void Move(float dt)
        {
            if (isKinematic || sleeping)
            {
                return;
            }
            if (_velocity.sqrMagnitude > 0f)
            {
                transform.position += _velocity * dt;
            }
            float w = _angularVelocity.magnitude;
            if (w > 0f)
            {
                transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, _angularVelocity) * transform.rotation;
            }
        }

        internal void CheckSleep()
        {
            if (isKinematic || sleeping)
            {
                return;
            }
            if (0.5f * (_velocity.sqrMagnitude + _angularVelocity.sqrMagnitude) < Physics.sleepThreshold)
            {
                if (++stillSteps >= 20)
                {
                    sleeping = true;
                    _velocity = Vector3.zero;
                    _angularVelocity = Vector3.zero;
                }
            }
            else
            {
                stillSteps = 0;
            }
        }

        private void ClearForces()
        {
            accel = Vector3.zero;
            deltaV = Vector3.zero;
            angularAccel = Vector3.zero;
            deltaW = Vector3.zero;
        }
    }
}

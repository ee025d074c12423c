/*
 * Animates a chain of tail bones so each frame they follow a sine wave trailing behind the owning
 * LivingEntity. Start finds that entity, registers the tail with it, builds the spring used for
 * Slap and may add a TailAnimator2. LateUpdate then does four things in order. It advances the
 * wave phase, eases a lagging copy of the entity's rotation, and aims each child at the point
 * GetSinPos returns for its cumulative distance. Last, it springs Slap toward SlapTarget while
 * SlapTarget decays. OnDrawGizmos draws the same curve, and _children and _distances are read as
 * parallel lists by index.
 */
using UnityEngine;
using System.Collections.Generic;
using DigitalSalmon;
using System;
using DigitalSalmon.Extensions;

namespace Assets.Code.GameLogic.Things.Extensions
{
    /// <summary>
    /// Start, OnEnable and LateUpdate also run in the editor, so steps meant only for play mode
    /// check Application.isPlaying.
    /// </summary>
    [ExecuteInEditMode]
    public class AutoTailSwim : MonoBehaviour
    {
        /// <summary>
        /// Moved each frame by a damped spring toward SlapTarget. Above 0.5 in magnitude it forces
        /// full swimming strength, above 0.9 it adds extra wave phase, and in GetSinPos it adds up
        /// to ±45° of yaw to the bend.
        /// </summary>
        [Range(-1f, 1f)]
        public float Slap;
        [Range(-1f, 1f)]
        public float SlapTarget;
        /// <summary>
        /// Spring velocity for Slap, carried between frames by HarmonicMotion.Calculate.
        /// </summary>
        float _slapVelocity;

        /// <summary>
        /// When set, GetSinPos puts the sideways wave on local y instead of local x.
        /// </summary>
        public bool FlipToHorizontal;

        public float TrackStrenght = 0.75f;
        public bool TrackMovement;
        public Vector3 TrackedPositionTail;
        public Vector3 TrackedPositionCenter;
        public LivingEntity e;
        public float DistanceScale = 1f;
        public int ChildCount = 1;
        public float Speed = 4;
        public float Stretch = 3;
        public float Width = 0.4f;
        public bool Visualize;
        public float Lenght = 3;
        public float DistanceOffset = 0.3f;
        public float LastTailDistance = 0.4f;
        [Range(0f, 0.05f)]
        public float AutoSmooth = 0.01f;
        public bool BendAnimation = true;

        /// <summary>
        /// Wave phase subtracted inside the sine, so as it grows the wave travels toward the tail
        /// tip.
        /// </summary>
        public float progress;
        [Range(-1f, 1f)]
        public float ExtraTurn;
        public float TotalDistanceScale = 1f;

        public bool Eel;

        /// <summary>
        /// Scale from 0 to 1 on the wave amplitude.
        /// </summary>
        protected float _swimmingStrenght;
        FIMSpace.FTail.TailAnimator2 _tailAnimator2;
        [SerializeField]
        protected List<Transform> _children;
        [SerializeField]
        protected List<float> _distances;
        [SerializeField]
        protected List<Quaternion> _initialRotaions;

        protected bool _animateOnlyOnSwim = true;
        public Vector3 Offset = Vector3.zero;
        public Vector3 Bend = Vector3.zero;
        /// <summary>
        /// Lagging copy of the entity's rotation; points farther back on the curve blend further
        /// toward it, which makes the tail trail through turns.
        /// </summary>
        protected Quaternion _lastingRotation = Quaternion.identity;

        public Vector3 DefaultRotationOffset = new Vector3(-90f, 90f, 0);

        /// <summary>
        /// Start adds each instance to this shared static list.
        /// </summary>
        static List<AutoTailSwim> allTails = new List<AutoTailSwim>();

        protected DigitalSalmon.HarmonicMotion.DampenedSpringMotionParams slapMotionParams;

        private float bonusProgrss = 0;
        /// <summary>
        /// Both spring arguments come from e.Scale: scale 1 gives (0.4, 15) and scale 2 gives (0.5,
        /// 10), so larger fish get a larger first and smaller second argument.
        /// </summary>
        void RecalculateSlapMotionParams()
        {
            slapMotionParams = HarmonicMotion.CalcDampedSpringMotionParams(0.3f + e.Scale / 10f, 5f + (10f / e.Scale));
        }

        void Start()
        {
            e = GetComponentInParent<LivingEntity>();
            if (e is Assets.Code.Things.Fish)
            {
                (e as Assets.Code.Things.Fish).SetTail(this);
                // Rebuilds the spring whenever the entity rescales, so slap response keeps
                // tracking size.
                e.OnScale += (f) =>
                {
                    RecalculateSlapMotionParams();
                };
                RecalculateSlapMotionParams();
            }

            // For these entity types, or when BendAnimation is off, the wave runs at full strength
            // all the time, because LateUpdate only eases the strength while _animateOnlyOnSwim is
            // true.
            if (e is Assets.Code.GameLogic.Things.SpecialFishes.Shark || e is Assets.Code.GameLogic.Things.SpecialFishes.MarineLizard  || e is Assets.Code.GameLogic.Things.SpecialFishes.ElectricEel || e is Assets.Code.GameLogic.Things.SpecialFishes.MorayEel || e is Assets.Code.GameLogic.Things.SpecialFishes.Placoderm || !BendAnimation)
            {
                _animateOnlyOnSwim = false;
                _swimmingStrenght = 1f;
            }
            if (e != null)
            {
                e.AddTail(this);

                _tailAnimator2 = GetComponentInChildren<FIMSpace.FTail.TailAnimator2>(true);

                if (Application.isPlaying)
                {
                    // Only in play mode, and only for entities whose MinSize exceeds 0.6, a
                    // TailAnimator2 is added to the first child when none exists, including
                    // inactive ones. It has waving off, no stretching and max distance on.
                    if (e.MinSize > 0.6f)
                    {
                        if (_tailAnimator2 == null)
                        {
                            _tailAnimator2 = transform.GetChild(0).gameObject.AddComponent<FIMSpace.FTail.TailAnimator2>();
                            _tailAnimator2.UseWaving = false;
                            _tailAnimator2.MaxStretching = 0;
                            _tailAnimator2.UseMaxDistance = true;
                        }
                    }
                }
            }
            allTails.Add(this);
        }

        protected virtual void LateUpdate()
        {

            // Nothing animates without an entity or while it is not at medium detail.
            if (e == null || !e.MediumDetail) return;

            // Fades the tail animator's weight to 0 while sprinting and back to 1 otherwise, at 2
            // per second, so a full fade takes half a second.
            if (_tailAnimator2)
                _tailAnimator2.TailAnimatorAmount = Mathf.MoveTowards(_tailAnimator2.TailAnimatorAmount, e.IsSprinting ? 0 : 1, Time.deltaTime * 2);
            // A strong slap pushes the wave phase forward by 25 × scale per second.
            if (Mathf.Abs(Slap) > 0.9f)
            {
                bonusProgrss += Time.deltaTime * 25f * e.Scale;
            }
            // Target is clamp01(strength + dt × (±25 − ExtraTurn)); dividing and then multiplying
            // by e.Scale cancels out. With dt 0.02, swimming and ExtraTurn 0, starting at 0: the
            // target is 0.5 and the lerp factor 0.6, giving 0.3.
            if (_animateOnlyOnSwim)
                _swimmingStrenght = Mathf.Lerp(_swimmingStrenght, Mathf.Clamp01(_swimmingStrenght + (Time.deltaTime * (((e.IsSwimming || Mathf.Abs(Slap) > 0.5) ? 25f : -25f) * 1f - (ExtraTurn)) / e.Scale * e.Scale)), Time.deltaTime * (e.IsSwimming ? 30f : 4f));

            // At 300 per second this reaches 1 almost at once.
            if (Mathf.Abs(Slap) > 0.5)
                _swimmingStrenght = Mathf.MoveTowards(_swimmingStrenght, 1f, Time.deltaTime * 300f);

            if (e.Dead == false)
            {
                // The phase only advances for a living entity that is not both wounded and under
                // NerfTime.
                if (!e.IsWounded || !e.NerfTime())
                {
                    float costam = Time.deltaTime;
                    float slapSpeed = Mathf.Abs(Slap * costam * 40);
                    float normalSpeed = costam * Mathf.Clamp(Mathf.Max(e.Magnitude, 0), 0 , 3 + (e.Scale / 2) + (e.IsSprinting ? 5 : 1)) * (Speed / Mathf.Clamp(e.Scale, 0.8f, 4));

                    // The conditional binds loosest, so this picks slapSpeed when it is larger,
                    // else GoVector.z × normalSpeed. Take dt 0.02, Slap 0.5, Magnitude 2, scale 1,
                    // Speed 4: slapSpeed is 0.4 and normalSpeed 0.02×2×4 = 0.16, so 0.4 is added.
                    progress += normalSpeed < slapSpeed ? slapSpeed : 0 + e.GoVector.z * normalSpeed;
                }
            }

            if (Eel)
            {
                // For eels the catch-up rate follows Magnitude plus three times Slap.
                // Quaternion.Lerp clamps the factor to [0,1].
                _lastingRotation = Quaternion.Lerp(_lastingRotation, e.transform.rotation, (AutoSmooth) + (Time.deltaTime / 6f) * (Speed / Mathf.Clamp(e.Scale, 0.8f, 4)) * ((e.Magnitude + Slap * 3) * (1 - ExtraTurn)));
            }
            else
                _lastingRotation = Quaternion.Lerp(_lastingRotation, e.transform.rotation, (AutoSmooth) + (e.IsSwimming && !e.RigidControll ? 0.03f : 0) + (Time.deltaTime / 6f) * (Speed / Mathf.Clamp(e.Scale, 0.8f, 4)) * ((e.Magnitude + (e.IsSwimming && !e.RigidControll ? 5 : 0)) * (1 - ExtraTurn)));

            float ANGNG = Quaternion.Angle(_lastingRotation, e.transform.rotation);
            // Caps the lag at 120°: at 150° it rotates 30° toward the body, leaving exactly 120°.
            if (ANGNG > 120)
            {
                _lastingRotation = Quaternion.RotateTowards(_lastingRotation, e.transform.rotation, ANGNG - 120);
            }

            // Distances add up from DistanceOffset, and the last child also gets LastTailDistance.
            // With offset 0.3, spacings 0.5 and 0.5, and last 0.4, the targets sit at 0.8 and 1.7.
            float currentDistance = DistanceOffset;

            for (int i = 0; i < _children.Count; i++)
            {
                currentDistance += _distances[i];
                if (i + 1 == _children.Count) currentDistance += LastTailDistance;

                Vector3 direction = GetSinPos(currentDistance) - _children[i].transform.position;
                // A zero direction is skipped because LookRotation cannot build a rotation from
                // it.
                if (direction == Vector3.zero) continue;

                // DefaultRotationOffset maps the bone's own axis onto the look direction.
                _children[i].transform.rotation = Quaternion.LookRotation(direction, e.transform.up) * Quaternion.Euler(DefaultRotationOffset);
            }

            if (TrackMovement)
            {
                // Both tracked points ease at Magnitude/3 per second, so they stay still while the
                // entity is stationary.
                TrackedPositionCenter = Vector3.Lerp(TrackedPositionCenter, transform.position - (e.TargetRotation) * Vector3.forward * e.Scale * 0.5f, Time.deltaTime * e.Magnitude/ 3);
                TrackedPositionTail = Vector3.Lerp(TrackedPositionTail, _children[(_children.Count - 1)].transform.position, Time.deltaTime * e.Magnitude / 3);
            }

            HarmonicMotion.Calculate(ref Slap, ref _slapVelocity, SlapTarget, slapMotionParams);
            // The target decays both proportionally and linearly (9 per second), so a slap fades
            // out and its spring settles back to 0.
            SlapTarget = Mathf.Lerp(SlapTarget, 0, Time.deltaTime);
            SlapTarget = Mathf.MoveTowards(SlapTarget, 0, Time.deltaTime * 9f);
        }

        protected virtual void OnDrawGizmos()
        {
            if (TrackMovement)
            {
                Gizmos.color = new Color(1f, 0f, 0f, 0.75f);
                Gizmos.DrawCube(TrackedPositionCenter, Vector3.one * 0.1f);
                Gizmos.DrawCube(TrackedPositionTail, Vector3.one * 0.1f);
            }

            Gizmos.color = new Color(1f, 1f, 1f, 0.5f);
            // Starts the white curve at the offset point, then samples GetSinPos every 0.05 up to
            // Lenght. Green lines link neighbouring children and yellow lines join each child to
            // its aim point.
            Vector3 lastgizmospos = e.transform.position + Offset * e.Scale;

            for (float z = 0; z < Lenght; z += 0.05f)
            {
                Vector3 prev_Gizmopos = lastgizmospos;
                lastgizmospos = GetSinPos(z);
                Gizmos.DrawLine(prev_Gizmopos, lastgizmospos);
            }

            float currentDistance = DistanceOffset;

            for (int i = 0; i < _children.Count; i++)
            {
                Gizmos.color = Color.green;
                currentDistance += _distances[i];
                if (i + 1 == _children.Count) currentDistance += LastTailDistance;

                if (i + 1 < _children.Count)
                    Gizmos.DrawLine(_children[i].position, _children[i + 1].position);

                Gizmos.color = Color.yellow;
                Gizmos.DrawLine(_children[i].position, GetSinPos(currentDistance));
            }
        }

        /// <summary>
        /// Runs only if e is already set. It snaps the lagging rotation to TargetRotation so the
        /// tail does not swing on enable, and it resets tracked points only in play mode.
        /// </summary>
        void OnEnable()
        {
            if (e != null)
            {
                _lastingRotation = e.TargetRotation;

                if (TrackMovement)
                {
                    if (!Application.isPlaying) return;
                    TrackedPositionCenter = transform.position - e.TargetRotation * Vector3.forward * e.Scale / 2;
                    TrackedPositionTail = _children[(_children.Count)-1].transform.position;
                }
            }
        }

        /// <summary>
        /// Returns the world point of the tail curve at a distance in unscaled units. Take distance
        /// 1.5, scale 2, Lenght 3: the scaled distance is 3 and the blend fraction 0.5. The point
        /// is then 3 units back, rotated halfway toward the lagging rotation, with amplitude Width
        /// × strength × 2 × 0.5.
        /// </summary>
        protected Vector3 GetSinPos(float distance)
        {
            // After this scaling, distance × Stretch / e.Scale equals the unscaled distance ×
            // Stretch, so the wave shape does not change with size.
            distance *= e.Scale;

            Vector3 result = Vector3.zero;

            Vector3 bendToUse = Bend + (new Vector3(0, 45f, 0) * Slap);

            if (FlipToHorizontal)
            {
                // Amplitude grows linearly from zero at the root to full at Lenght, and −distance
                // places the point behind along the blended rotation.
                result = e.transform.position + e.transform.rotation * (Offset * e.Scale) +
                    (Quaternion.Lerp(e.transform.rotation, _lastingRotation * Quaternion.Euler(bendToUse), (distance + ExtraTurn) / (Lenght * e.Scale)) * new Vector3(0, Mathf.Sin(distance * Stretch / e.Scale - progress - bonusProgrss) * (Width * _swimmingStrenght) * e.Scale * (distance / (Lenght * e.Scale)), -distance));
            }

            else
            {
                result = e.transform.position + e.transform.rotation * (Offset * e.Scale) +
                       (Quaternion.Lerp(e.transform.rotation, _lastingRotation * Quaternion.Euler(bendToUse), (distance + ExtraTurn) / (Lenght * e.Scale)) * new Vector3(Mathf.Sin(distance * Stretch / e.Scale - progress - bonusProgrss) * (Width * _swimmingStrenght) * e.Scale * (distance / (Lenght * e.Scale)), 0, -distance));
            
            }
            return result;
        }
    }

    /// <summary>
    /// Declares no members, so it behaves exactly like AutoTailSwim; the eel blending depends on
    /// the Eel field, not on this type.
    /// </summary>
    public class AutoTailSwimEel : AutoTailSwim
    {

    }
}

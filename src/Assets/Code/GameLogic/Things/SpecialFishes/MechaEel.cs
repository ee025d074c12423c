/*
 * Drives a mechanical eel's visuals on top of the electric eel's behaviour. It picks a swim clip
 * from which way the target heading lies. Each LateUpdate eases a motor-boost value and an
 * emission value with damped springs and advances the rotor spin. It then writes rotor and motor
 * transforms, the swim sound's pitch and volume, and the material's emission colour. Start caches
 * the renderer that LateUpdate later needs.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using Assets.Code;
using DigitalSalmon;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class MechaEel : ElectricEel
    {
        /// <summary>
        /// Static, so every MechaEel shares these spring parameters; both springs in LateUpdate use
        /// them.
        /// </summary>
        public static HarmonicMotion.DampenedSpringMotionParams Params = HarmonicMotion.CalcDampedSpringMotionParams(0.3f, 19);
        private SkinnedMeshRenderer _Renderer;

        [SerializeField] 
        private Transform[] _sideMotors;

        [SerializeField] 
        private Transform[] _sideRotors;
        public AudioSource _swimSound;
        private float _motorBoost = 0f;
        private float _motorBoostVelocity = 0f;
        private float _emis = 0f;
        private float _emisVelocity = 0f;
        /// <summary>
        /// Counted in full turns; LateUpdate multiplies it by 360, so 1.5 becomes 540 degrees.
        /// </summary>
        private float _rotorsProgress = 0;

        protected override void Start()
        {
            base.Start();
            _Renderer = GetComponentInChildren<SkinnedMeshRenderer>(true);
        }

        protected override void UpdateSwimAnim()
        {
            Vector3 dir = TargetRotation * Vector3.forward;
            // Dot of the wanted heading with the body's right axis: positive means turning right.
            // The ±0.05 dead zone keeps small deviations on the forward or idle clips.
            float drot = Vector3.Dot(dir, transform.right);

            if (drot > 0.05f)
            {
                Animation.CrossFade("SwimRight");
            }
            else if (drot < -0.05f)
            {
                Animation.CrossFade("SwimLeft");
            }
            else if (IsSwimming)
            {
                Animation.CrossFade("SwimForward");
                if (IsSprinting)
                {
                    // Issued after the forward cross-fade, so when sprinting the sprint clip is
                    // the last one requested.
                    Animation.CrossFade("SwimForwardSprint");
                }
            }
            else
            {
                Animation.CrossFade("Idle");
            }
        }

        protected override void LateUpdate()
        {
            // Boost target is 0 when dead, 0.85 when not swimming, 1 when swimming and 1.3 when
            // sprinting; the result later sets sound pitch and volume.
            HarmonicMotion.Calculate(ref _motorBoost, ref _motorBoostVelocity,
                Dead ? 0 : (IsSwimming ? (1f * (IsSprinting ? 1.3f : 1)) : 0.85f), Params);

            HarmonicMotion.Calculate(ref _emis, ref _emisVelocity, PassiveValue, Params);

            // Rotors always spin 0.2 turns per second; swimming adds 1 and sprinting 3.
            _rotorsProgress += Time.deltaTime / 5;
            if (IsSwimming)
            {
                _rotorsProgress += IsSprinting ? 3 * Time.deltaTime : 1 * Time.deltaTime;
            }
            
            // Rotor and motor transforms are assigned after base.LateUpdate, so these values are
            // the last ones written this frame.
            base.LateUpdate();

            // Both arrays need at least two entries or this indexing throws.
            _sideRotors[0].localPosition = new Vector3(-0.3333f, 0.089f, 0.017f);
            _sideRotors[1].localPosition = new Vector3(-0.3333f, -0.089f, 0.017f);

            _sideRotors[0].localEulerAngles = new Vector3(_rotorsProgress * 360, 0, 180);
            _sideRotors[1].localEulerAngles = new Vector3(_rotorsProgress * 360, 0, 180);

            _sideRotors[0].localScale = Vector3.one;
            _sideRotors[1].localScale = Vector3.one;

            _sideMotors[0].localScale = Vector3.one;
            _sideMotors[1].localScale = Vector3.one;

            _swimSound.pitch = 1f * _motorBoost;
            _swimSound.volume = 1f * _motorBoost;

            // Writing to sharedMaterial changes every renderer using that material. Emission runs
            // from black at _emis 0 to white times 2 at 1, so 0.5 gives (1,1,1).
            _Renderer.sharedMaterial.SetColor("_EmissionColor", Color.Lerp(Color.black, new Color(1, 1, 1) * 2, _emis));
        }

        protected override string GetMeatName(float value, string level)
        {
            // Ignores value and level; the integer Random.Range excludes its upper bound, so the
            // name ends in 3 or 4.
            return $"MechanicMeat{UnityEngine.Random.Range(3, 5)}";
        }
    }
}

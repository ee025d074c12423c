/*
 * A boss marine lizard with a sprint dive, sail drag, banking and swinging flippers, plus an
 * achievement on death. The death handler registered in Start grants the achievement only on the
 * "Great map" scene, not during quit, and only when the last damage came from the player's current
 * entity. RotateToTargetFree halves the sail's drag during strong sprints and restores it
 * otherwise. LateUpdate rolls the body against the turn angle and swings the flippers from that
 * angle. _doMovement spends energy while sprinting.
 */
using Assets.Code;
using Assets.Code.GameLogic.Audio;
using Assets.Code.GameLogic.Things.Extensions;
using Assets.Code.Things;
using Assets.Code.UI;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Mosasaurus : MarineLizard
    {
        public AutoTailSwim tailSwim;
        public Transform[] LeftFlipper;
        public Transform[] RightFlipper;
        /// <summary>
        /// Static and overwritten in each instance's Start, so it holds the most recently started
        /// one.
        /// </summary>
        static Mosasaurus TheBoss;
        /// <summary>
        /// Static flag set on application quit, so deaths during shutdown grant nothing.
        /// </summary>
        static bool isShuttingDown;

        protected override void Start()
        {
            base.Start();
            TheBoss = this;

            OnDeath += () =>
            {
                if (LoadingScreen.SceneName != "Great map") return;
                if (isShuttingDown) return;

                if (PlayerController.Instance != null && PlayerController.Instance.CurrentLivingEntity != null && LastDamage == PlayerController.Instance.CurrentLivingEntity)
                {
                    if (!SteamStatsAndAchievements.IsAchieved(SteamStatsAndAchievements.Achievement.ACH_MOSA))
                    {
                        SteamStatsAndAchievements.Achieve(SteamStatsAndAchievements.Achievement.ACH_MOSA);
                    }
                }
            };
        }

        void OnApplicationQuit()
        {
            isShuttingDown = true;
        }

        /// <summary>
        /// -1 is the "not captured" sentinel. The first call records the sail's own drag, so
        /// repeated halving never compounds.
        /// </summary>
        float SAILDRAG = -1;
        Quaternion Rot = Quaternion.identity;

        protected override void RotateToTargetFree()
        {
            if (IsSwimming && IsSprinting && Energy > 0.1f)
            {
                // While sprinting with energy above 0.1, pulls the heading downward at 10 degrees
                // per second.
                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(Forward + Vector3.down, Vector3.up), 10 * Time.deltaTime);

                if (Sail)
                {
                    if (SAILDRAG < 0)
                    {
                        SAILDRAG = Sail.Drag;
                    }
                    Sail.Drag = SAILDRAG / 2f;
                }

                // Tail animation advances 3 extra units per second during the sprint.
                tailSwim.progress += Time.deltaTime * 3;
                base.RotateToTargetFree();
            }
            else
            {
                if (Sail)
                {
                    if (SAILDRAG < 0)
                    {
                        SAILDRAG = Sail.Drag;
                    }
                    Sail.Drag = SAILDRAG;
                }

                base.RotateToTargetFree();
            }
        }
        protected override void _doMovement()
        {
            // Sprint factor is 1.5 * Energy + 0.3, so it is 1.8 at full energy and falls to the
            // non-sprint 0.3 at zero energy.
            float strenght = (Fish.DragBoost * Fish.GlobalFishSpeed * CurrentSpeed * (IsSprinting ? ((1.5f * Energy) + 0.3f) : 0.3f)) * TotalSpeedModfier;

            if (IsSprinting)
            {
                Energy -= 0.3f * FixedDeltaTime();
            }

            // VelocityChange ignores mass; a Slow of 1 removes the push entirely.
            rigidbody.AddRelativeForce(GoVector * strenght * FixedDeltaTime() * 500 * (1 - Slow), ForceMode.VelocityChange);
        }

        protected override void UpdateSwimAnim()
        {
            base.UpdateSwimAnim();

            if (IsSwimming && IsSprinting && Energy > 0.1f)
            {
                // Above 0.1 energy the sprint clip fully replaces Swim; otherwise only the sprint
                // weight is cleared.
                Animation.Blend("Swim", 0);
                Animation.Blend("SwimSprint", 1f);
            }
            else
            {
                Animation.Blend("SwimSprint", 0);
            }
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();

            if (Dead)
                return;

            Vector3 a = TargetRotation.eulerAngles;
            Vector3 from = transform.forward;
            Vector3 to = TargetRotation * Vector3.forward;
            // Vector3.Angle is unsigned, so the cross product's y sign marks left turns. A target
            // 40 degrees to the left gives y = -40 and a roll of 40.
            float y = Vector3.Angle(from, to);
            Vector3 rhs = Vector3.Cross(from, to);

            if (rhs.y < 0f)
            {
                y = -y;
            }

            a.z = -y;
            TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Euler(a), Time.deltaTime);

            float angle = Quaternion.Angle(TargetRotation, transform.rotation);
            // Keeps the target rotation within 150 degrees of the current rotation.
            if (angle > 150)
            {
                TargetRotation = Quaternion.RotateTowards(TargetRotation, transform.rotation, angle - 150);
            }

            Quaternion fromToRot = Quaternion.Euler(0, y, 0);
            // Smoothed both proportionally and by at least 30 degrees per second, so small
            // remaining gaps still close.
            Rot = Quaternion.Lerp(Rot, fromToRot, Time.deltaTime / 3);
            Rot = Quaternion.RotateTowards(Rot, fromToRot, Time.deltaTime * 30);

            for (int i = 0; i < LeftFlipper.Length; i++)
            {
                // Adds the smoothed turn rotation to the left flippers and its inverse to the
                // right ones, so the two sides swing opposite ways.
                LeftFlipper[i].localEulerAngles += Rot.eulerAngles;
            }
            for (int i = 0; i < RightFlipper.Length; i++)
            {
                RightFlipper[i].localEulerAngles += Quaternion.Inverse(Rot).eulerAngles;
            }
        }

        public override bool IsBoss
        {
            get
            {
                return true;
            }
        }

        protected override void DoRandomSound()
        {
            // The player's own mosasaurus plays no random sounds.
            if (IsMyPlayer)
                return;

            if (RandomSound.Count > 0)
            {
                string soundName = RandomSound[Random.Range(0, RandomSound.Count)].name;
                var se = Generic.Monosingleton<Audiomanager>.Instance.PlaySoundEffect(soundName, Position, Random.Range(0.5f, 1), false, false);
                se.AudioSource.outputAudioMixerGroup = randomMixer;
                se.Pitch = Random.Range(0.75f, 1f);
                // Hearing range grows with size, e.g. 25 at Scale 2. Volume can exceed 1 through
                // Anger, and parenting keeps the sound on the body.
                se.maxDistance = 5 + 10 * Scale;
                se.volume = Random.Range(0.5f, 1) + Anger * 0.5f;
                se.transform.parent = transform;
                se.transform.localPosition = Vector3.zero;
            }
        }
    }
}

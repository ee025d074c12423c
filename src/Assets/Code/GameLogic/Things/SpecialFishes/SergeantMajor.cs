/*
 * SergeantMajor is a schooling fish. It remembers up to four other SergeantMajors it has met,
 * steers after them in a boid-like way while moving randomly, and forgets them on Miss. Its
 * swimming look is procedural: three swim clips limited to the side fins, one blend shape driven
 * by a damped spring on turning, and another for breathing whose pace depends on energy. It only
 * eats what it can swallow whole.
 */
using Assets.Code.GameLogic.Things;
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.Things;
using Assets.Code.Things.Foods;
using DigitalSalmon;
using DigitalSalmon.Extensions;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class SergeantMajor : Fish
    {
        [SerializeField]
        private SkinnedMeshRenderer _renderer;
        [SerializeField]
        private Transform[] _sideFins;

        #region SwimmingAnim

        private float breathingDelta;
        #endregion

        #region SwimmingAnim
        private float turnDelta;
        private float turnVelocity;
        public static HarmonicMotion.DampenedSpringMotionParams Params = HarmonicMotion.CalcDampedSpringMotionParams(0.7f, 30);
        #endregion

        /// <summary>
        /// Fixed-size table of four slots, filled in Confront and cleared in Miss. An empty slot is
        /// null.
        /// </summary>
        private Fish[] _friends;
        private float groupIntensity;
        private float _lastTimeSearchedForCarp;

        /// <summary>
        /// A tiny shared offset added to every look vector, so LookRotation is never given a zero
        /// vector when positions or headings cancel out. All instances share this static value.
        /// </summary>
        private static Vector3 co = new Vector3(0.001f, 0, 0);

        public override void Miss(ActiveThing other)
        {
            // Only the first slot holding this fish is cleared. The array must already exist,
            // which Start guarantees.
            for(int i = 0; i < _friends.Length; i++)
            {
                if(_friends[i] == other)
                {
                    _friends[i] = null;
                    break;
                }
            }
        }

        public override void Confront(ActiveThing other)
        {
            base.Confront(other);
            // Random.Range with ints returns 0 to 99, so this passes 49 times in 100. A new friend
            // takes the first empty slot and is ignored when all four are full.
            if(Random.Range(0, 100) > 50)
            {
                if(other is SergeantMajor)
                {
                    for(int i = 0; i < _friends.Length; i++)
                    {
                        if(_friends[i] == null)
                        {
                            _friends[i] = other as Fish;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Distance bands are scaled by Scale. At Scale 1, beyond 10.5 units with Energy above 0.9
        /// it turns toward the friend and sprints; beyond 0.4 it turns toward it without sprinting;
        /// under 0.2 it turns away; between 0.2 and 0.4 there is no positional steering. Every call
        /// then also blends toward the friend's heading.
        /// </summary>
        private void FollowBoidLike(LivingEntity e, float strenght)
        {
            if(e != null)
            {
                float fwd = Vector3.Dot(Forward, e.Position - Position);
                float mgn = Vector3.Distance(Position, e.Position);
                if(mgn > 10.5f * Scale && Energy > 0.9f)
                {
                    TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.LookRotation(e.Position - Position + co), .5f * strenght);
                    IsSprinting = true;
                }
                else if(mgn > 0.4f * Scale)
                {
                    TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.LookRotation(e.Position - Position + co), .5f * strenght);
                    IsSprinting = false;
                }
                else if(mgn < 0.2f * Scale)
                {
                    TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.LookRotation(Position - e.Position + co), .5f * strenght);
                }

                TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.LookRotation(e.Forward * 0.5f + co), .5f * strenght);

                // fwd is an unnormalised projection, so it means the friend must be at least 0.25
                // units ahead before this fish keeps swimming.
                if(fwd < 0.25)
                {
                    IsSwimming = false;
                }
                else
                {
                    IsSwimming = true;
                }
            }
        }

        protected override void RandomMovement(float ACTION = 1)
        {
            base.RandomMovement(ACTION);
            if(state != State.Idle && state != State.Mating && state != State.Killing)
            {
                // Friends are followed one after another at strength 0.2, which is a lerp factor
                // of 0.1 each. Later slots therefore get the last word. The Unity bool check also
                // skips destroyed fish.
                if(Chance(50))
                    for(int i = 0; i < _friends.Length; i++)
                    {
                        if(_friends[i])
                        {

                            FollowBoidLike(_friends[i], .2f);
                        }
                    }
            }

            if(Chance(0.1f))
            {
                // About once in a thousand calls, if Chance takes a percentage, the offset is
                // redrawn with a length under 0.04.
                co = (Random.insideUnitSphere) / 25;
            }
        }

        public override bool CanEatThisTing(ActiveThing thing)
        {
            return base.CanEatThisTing(thing) && CanBeSwallowedWhole(thing);
        }

        protected override void Start()
        {
            // Allocated before base.Start, because Miss and Confront index it without a null
            // check.
            _friends = new Fish[4];

            base.Start();
            // On layer 2 and mixed only into the side fins, the three swim clips move the fins on
            // top of the body's Idle blend.
            Animation["SwimForward"].layer = 2;
            Animation["SwimRight"].layer = 2;
            Animation["SwimLeft"].layer = 2;

            for(int i = 0; i < _sideFins.Length; i++)
            {
                Animation["SwimForward"].AddMixingTransform(_sideFins[i], true);
                Animation["SwimRight"].AddMixingTransform(_sideFins[i], true);
                Animation["SwimLeft"].AddMixingTransform(_sideFins[i], true);
            }
        }

        protected override void UpdateSwimAnim()
        {
            Animation.Blend("Idle");
            Vector3 rot = TargetRotation * Vector3.forward;
            // steer is the sideways part of the target heading: positive means right, and within
            // ±0.05 counts as straight.
            float steer = Vector3.Dot(rot, transform.right);
            if(steer > 0.05f)
            {
                Animation.CrossFade("SwimRight");
            }
            else if(steer < -0.05f)
            {
                Animation.CrossFade("SwimLeft");
            }
            else
            {
                Animation.CrossFade("SwimForward");
            }
            // turnDelta near 1 drives this weight toward 0. Once Magnitude exceeds 2, the spring
            // target is |steer × 15| clamped to 1, for example 0.6 at steer 0.04 and 1 from about
            // 0.067; at low speed the target is always 1.
            _renderer.SetBlendShapeWeight(0, 100f - (turnDelta * 100f));
            _renderer.SetBlendShapeWeight(1, Mathf.PingPong(Time.time + breathingDelta, 1f) * 100f);
            // The breathing phase moves faster as Energy drops. At Energy 0.4 it gains 3 per
            // second on top of time, so the 0–100 ping-pong cycles quicker.
            breathingDelta += (1 - Energy) * (Time.deltaTime) * 5;

            HarmonicMotion.Calculate(ref turnDelta, ref turnVelocity, Magnitude > 2 ? Mathf.Clamp01(Mathf.Abs(steer * 15f)) : 1f, Params);
        }

        #region UNET
        private void UNetVersion() {}

        /// <summary>
        /// The result matches the base result, since no state is added.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool flgRet = false;
            bool flg = base.OnSerialize(writer, forceAll);
            return flgRet | flg;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
        #endregion
    }
}

/*
 * Snakehead is a Predator that only takes prey more than half its own scale. It plays turning
 * clips by steering direction, with a separate steering layer on the chest fins. It adds no
 * network state.
 */
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.GameLogic.Things.SpecialFishes;
using DigitalSalmon.Extensions;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Snakehead : Predator
    {

        public Transform[] ChestFinTransforms;
        public Transform[] SideFinTransforms;

        protected override void Start()
        {
            base.Start();
            // Layer 2 with mixing on the chest fins keeps the steering clips on those fins while
            // the turn clips drive the body.
            Animation["SteeringOff"].layer = 2;
            Animation["SteeringOn"].layer = 2;

            for(int i = 0; i < ChestFinTransforms.Length; i++)
            {
                Animation["SteeringOff"].AddMixingTransform(ChestFinTransforms[i], true);
                Animation["SteeringOn"].AddMixingTransform(ChestFinTransforms[i], true);
            }
        }

        protected override void UpdateSwimAnim()
        {
            base.UpdateSwimAnim();
            Vector3 rot = TargetRotation * Vector3.forward;
            float steer = Vector3.Dot(rot, transform.right);
            if(steer > 0.1f)
            {
                Animation.CrossFade("TurningRight");
            }
            else if(steer < -0.1f)
            {
                Animation.CrossFade("TurningLeft");
            }
            else
            {
                Animation.CrossFade("Idle");
            }

            // Any nonzero steer selects SteeringOn, so SteeringOff is used only when the heading
            // is exactly straight; it fades in over one second.
            if(Mathf.Abs(steer) > 0.0f)
            {
                Animation.CrossFade("SteeringOn");
            }
            else
            {
                Animation.CrossFade("SteeringOff", 1);
            }
        }

        public override bool CanEatThisTing(ActiveThing thing)
        {
            // At Scale 2, for example, only things with Scale above 1 qualify, in addition to the
            // Predator rules.
            return base.CanEatThisTing(thing) && thing.Scale > Scale * 0.5f;
        }

        #region UNET
        private void UNetVersion() {}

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

/*
 * A breakable food that can hang from a spring joint, counts its live instances, can switch to a
 * camouflage material, and plays a random break sound when it dies. Awake builds the joint before
 * Start runs, and the Scale setter then keeps the joint anchor matched to the object's uniform
 * size.
 */
using UnityEngine;
using Assets.Code.Generic;
using Assets.Code.GameLogic.Audio;
using Assets.Code.GameLogic.Maps;
using Assets.Code.Things;
using UnityEngine.Networking;

namespace Assets.Code.GameLogic.Things.Foods
{
    public class Bumph : Food
    {
        /// <summary>
        /// Start raises it and OnDestroy lowers it, so it counts live instances of this class and
        /// of subclasses such as SeaUrchin and SwampHiddenFood.
        /// </summary>
        public static int Amount = 0;
        private SpringJoint joint;

        public bool CreateJoint;

        protected override void Awake()
        {
            base.Awake();
            if (CreateJoint)
            {
                // No connectedBody is set, so the joint ties the object to a fixed point in world
                // space. If force or torque passes 12, Unity breaks and removes the joint, and the
                // null check in Scale then skips it.
                joint = gameObject.AddComponent<SpringJoint>();
                joint.spring = 200;

                joint.damper = 1;

                joint.minDistance = 0.01f;
                joint.maxDistance = 0.05f;

                joint.breakForce = 12;
                joint.breakTorque = 12;

                joint.anchor = new Vector3(0, 0f, -0.15f);
            }
        }
        protected override void Start()
        {
            base.Start();
            Amount++;
            if(Invisible)
            {
                var skinnedMeshRenderer1 = GetComponentInChildren<Renderer>();
                skinnedMeshRenderer1.sharedMaterial = MaterialManager.GetCamoMat(skinnedMeshRenderer1.sharedMaterial);
                skinnedMeshRenderer1.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            OnDeath += () => {
                // Random.Range with ints excludes the upper bound, so the clip suffix is 1, 2 or
                // 3. Hearing range grows with size: Scale 0.5 gives a maxDistance of 8.
                AudioSoundEffect sound = Audiomanager.Instance.PlaySoundEffectMixer("mussel_on_break_0" + UnityEngine.Random.Range(1, 4), transform.position, 1, false, "fish_attack");
                sound.maxDistance = 1 + Scale * 14;
            };
        }


        protected override void OnDestroy()
        {
            base.OnDestroy();
            Amount--;
        }

        public override float Scale
        {
            get
            {
                return _scale;
            }
            set
            {
                _scale = value;
                transform.localScale = Vector3.one * _scale;
                if (joint != null && CreateJoint)
                {
                    // The anchor offset scales with the body, so Scale 2 moves it from z -0.15 to
                    // z -0.3.
                    joint.anchor = new Vector3(0, 0f, -0.15f) * _scale;
                }
            }
        }
        
        // UNet stuff below 
        void UNetVersion(){}
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool wroteSyncData = false;
            bool baseWroteSyncData = base.OnSerialize(writer, forceAll);
            return wroteSyncData || baseWroteSyncData;
        }
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
    }
}

/*
 * Pufferfish behaviour driven by PassiveValue as an inflation amount. Inflation morphs and
 * rescales the body and raises Scale up to double. It enables a harm trigger and slows the fish at
 * full puff. Contact poisons at high inflation, the active cast hits bitten targets with
 * knockback, and escaping fires the ability.
 */
using UnityEngine;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Fugu : Parrotfish
    {
        public SkinnedMeshRenderer SkinnedMeshRenderer;
        public Transform Chest;
        public Transform Head;
        public Transform ChestFin;
        public Transform LowChest;
        public Transform RightFin;
        public Transform LeftFin;
        public SphereCollider Trigger;
        protected override void Update()
        {
            base.Update();
            // The puff blend shape eases toward PassiveValue*100 at a rate of 5 per second instead
            // of jumping.
            SkinnedMeshRenderer.SetBlendShapeWeight(0,Mathf.Lerp(SkinnedMeshRenderer.GetBlendShapeWeight(0),PassiveValue*100f,Time.deltaTime*5f));
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();
            // At full inflation the chest is 15% larger and the head, fins and low chest are 15%
            // smaller. Above 0.98 the speed decays by 10% per frame; otherwise it eases back
            // toward MovemSpeed.
            if (HighDetail)
            {
                Chest.localScale = Vector3.one + Vector3.one*PassiveValue*0.15f;
                Head.localScale = Vector3.one - Vector3.one * PassiveValue * 0.15f;
                ChestFin.localScale = Vector3.one - Vector3.one * PassiveValue * 0.15f;
                LowChest.localScale = Vector3.one - Vector3.one * PassiveValue * 0.15f;
                RightFin.localScale = Vector3.one - Vector3.one * PassiveValue * 0.15f;
                LeftFin.localScale = Vector3.one - Vector3.one * PassiveValue * 0.15f;
                EyeSlide += PassiveValue*Time.deltaTime;
                if (PassiveValue > 0.98)
                {
                    CurrentSpeed *= 0.9f;
                }
                else
                    CurrentSpeed = Mathf.Lerp(CurrentSpeed, MovemSpeed, Time.deltaTime/5f);
            }
        }
        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            // In a networked session only the authoritative copy changes the trigger.
            if ((CustomNetworkManager.IsClient || CustomNetworkManager.IsServer))
            {
                if (!this.hasAuthority)
                    return;
            }

            // The trigger exists only above 0.1 inflation, and its radius is 1.1*PassiveValue: 0.5
            // inflation gives 0.55.
            Trigger.enabled = PassiveValue > 0.1f;
            if (PassiveValue > 0.1f)
            {
                Trigger.radius = 1.1f*PassiveValue;
            }
        }
        protected override void Escape()
        {
            base.Escape();
            if (ActiveCooldown < 0.1f)
            {
                Active.Activate(this);
            }
        }
        /// <summary>
        /// Inflation adds up to 100%: with _scale 1 and PassiveValue 0.5, Scale is 1.5. The damage
        /// and knockback formulas below use this value.
        /// </summary>
        public override float Scale
        {
            get
            {
                return _scale + _scale*PassiveValue;
            }
        }
        protected override void RotateToTargetFree()
        {
            if (RigidControll || rigidbody == null)
                return;
            // While barely inflated, the fugu clears spin and rolls back upright at 30 degrees per
            // second, or 0.85 of that under AI control. A puffed fugu keeps its roll.
            if (PassiveValue < 0.3f)
            {
                rigidbody.angularVelocity = Vector3.zero;
                Vector3 euler = TargetRotation.eulerAngles;
                TargetRotation =
                    Quaternion.RotateTowards(TargetRotation,
                        Quaternion.Euler(new Vector3(euler.x, euler.y, 0)),
                        30f*Time.deltaTime*(IsContolledExternaly ? 1f : 0.85f));
            }
            rigidbody.MoveRotation(Quaternion.RotateTowards(rigidbody.rotation, TargetRotation, Time.deltaTime * RotationSpeed));
        }

        private void OnTriggerEnter(Collider other)
        {
            // Contact poisons only at over 0.8 inflation and only bodies of a different type.
            if (rigidbody != null && PassiveValue > 0.8f && other.attachedRigidbody != null && other.attachedRigidbody != rigidbody)
            {
                var at = other.attachedRigidbody.GetComponent<ActiveThing>();
                if (at != null && at.GetType() != GetType())
                {
                    DealDamage(at, CalculateDamage(Scale) * 1f * PassiveValue, DamageType.Poison);
                    if (!(at is Assets.Code.Things.Food))
                    {
                        // The push is scaled by the size ratio: a Scale 2 fugu hitting a Scale 1
                        // fish gives it twice the velocity times 2, while the fugu gets back minus
                        // the velocity times 0.5 times 2.
                        other.attachedRigidbody.AddForceAtPosition(rigidbody.velocity*(Scale/at.Scale)*2f,
                            transform.position, ForceMode.Impulse);
                        rigidbody.AddForceAtPosition(-rigidbody.velocity * (at.Scale / Scale) * 2f,
                           other.transform.position, ForceMode.Impulse);
                    }
                }
            }
        }
        /// <summary>
        /// For each bitten thing of another type, this releases the fugu's bite, deals five times
        /// the size damage scaled by inflation, frees the target's own bite and applies the same
        /// mutual knockback as contact.
        /// </summary>
        public void OnActiveCast()
        {
            for (int i = 0; i < Bitten.Count; i++)
            {
                var at = Bitten[i];
                if (at != null && at.GetType() != this.GetType())
                {
                    DestroyBite();
                    DealDamage(at, CalculateDamage(Scale) * 5f * PassiveValue, DamageType.Normal);
                    // Checked again because DealDamage runs between the first check and this use.
                    if (at != null)
                    {
                        if (at is LivingEntity)
                        {
                            (at as LivingEntity).DestroyBite();
                        }
                        if (!(at is Assets.Code.Things.Food))
                        {
                            at.rigidbody.AddForceAtPosition(rigidbody.velocity * (Scale / at.Scale) * 2f,
                                transform.position, ForceMode.Impulse);
                            rigidbody.AddForceAtPosition(-rigidbody.velocity * (at.Scale / Scale) * 2f,
                                at.transform.position, ForceMode.Impulse);
                        }
                    }
                }
            }
        }
    }
}

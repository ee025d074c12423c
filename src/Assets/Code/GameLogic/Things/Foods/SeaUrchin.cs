/*
 * A poisonous Bumph that bursts into small SimpleFood pieces and hurts creatures without beaks
 * that touch it or bite it. BreakIntoMeat plays a sound and an explosion only when the camera is
 * within 30 units. It scatters the pieces, then hands over to Food.BreakIntoMeat for the
 * SplitsInto list.
 */
using Assets.Code.GameLogic.Audio;
using Assets.Code.GameLogic.Maps;
using Assets.Code.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Code.GameLogic.Things.Foods
{
    public class SeaUrchin : Bumph
    {
        public override bool IsPoisonous { get { return true; } }

        public override void BreakIntoMeat()
        {
            if (Vector3.Distance(InGameCamera.CameraPosition, Position) < 30)
            {
                AudioSoundEffect sound = Audiomanager.Instance.PlaySoundEffectMixer("mussel_on_break_0" + Random.Range(1, 4), transform.position, 1, false, "fish_attack");
                sound.maxDistance = 1 + Scale * 14;
            }

            // The loop thresholds run 1.5, 1.15, 0.80, 0.45, 0.10 and -0.25. Random.value never
            // exceeds 1, so the first two passes always run, the third has an 80% chance, the
            // fourth 45% and the fifth 10%. The result is 2 to 5 pieces.
            float iteration = 1.5f;

            if (SplitsIntoSF.Count > 0)
            {
                Position = transform.position;
                while (Random.value < iteration)
                {
                    iteration -= 0.35f;
                    // Picks can repeat. Once a child piece has been moved to another parent it no
                    // longer counts as a child, so picking it again creates a copy instead.
                    SimpleFood f = SplitsIntoSF[Random.Range(0, SplitsIntoSF.Count)];
                    Vector3 offset = (transform.forward + Random.onUnitSphere * 0.5f).normalized;
                    // The name is read from the template before Instantiate gives the clone a
                    // different name, so the FloatingFoodManager lookup uses the template's name.
                    string name = f.name;

                    if (f.transform.parent == transform)
                    {
                        f.gameObject.SetActive(true);
                    }
                    else
                    {
                        f = Instantiate(f.gameObject, Position + offset * 0.3f, transform.rotation).GetComponent<SimpleFood>();
                        if (FloatingFoodManager.ActiveInstances.ContainsKey(name))
                        {
                            FloatingFoodManager.ActiveInstances[name].Add(f.GetComponent<Rigidbody>());
                        }
                        
                    }
                    // Moving each piece to the urchin's parent keeps it in the scene after the
                    // urchin itself is removed.
                    f.gameObject.transform.parent = transform.parent;

                    if (LastDamage != null)
                    {
                        // offset is normalized, so each piece gets a velocity change of one unit,
                        // and only when something has damaged the urchin.
                        f.GetComponent<Rigidbody>().AddForce(offset, ForceMode.VelocityChange);
                    }
                }
            }

            if (Vector3.Distance(InGameCamera.CameraPosition, Position) < 30)
            {
                var explosion = GFX.Instance.Spawn("SeaUrchinExplosion", transform.position, transform.rotation);
                explosion.transform.localScale = Vector3.one * Scale;
            }
            // Food.BreakIntoMeat spawns the SplitsInto pieces and removes this object only when
            // SplitsInto has entries.
            base.BreakIntoMeat();
        }

        void OnTriggerEnter(Collider other)
        {
            if (other)
            {
                LivingEntity entity = other.GetComponent<LivingEntity>();
                // Creatures with a beak mouth or plate skin are immune to the spines on contact.
                if (entity && entity.Mouth != MouthType.Beak && entity.Skin != SkinType.Plate)
                {
                    DealUrchinDamageDamage(entity);
                }
            }
        }

        private void DealUrchinDamageDamage(LivingEntity attacker)
        {
            if (attacker.IsMyPlayer)
            {
                // The creature is charged poison damage against itself, equal to 7.5% of its max
                // health, so MaxHealth 200 loses 15. Only the local player's creature is affected.
                attacker.TakeDamage(attacker.MaxHealth * 0.075f, attacker, LivingEntity.DamageType.Poison);
                Audiomanager.Instance.PlaySoundEffectMixer("sea_urchin_hit_0" + Random.Range(1, 4), transform.position, 1, false, "sea_urchin_hit");
            }
        }

        public override void TakeDamage(float damage, LivingEntity attacker, LivingEntity.DamageType damageType = LivingEntity.DamageType.Normal)
        {
            base.TakeDamage(damage, attacker, damageType);
            // Biting brings the same penalty, but only the mouth is checked here, so plate skin
            // gives no protection.
            if (attacker && attacker.Mouth != MouthType.Beak)
            {
                DealUrchinDamageDamage(attacker);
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

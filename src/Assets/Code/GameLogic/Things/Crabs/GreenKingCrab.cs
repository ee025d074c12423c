/*
 * Boss variant of GreenCrab that gathers green crabs into a group it leads, pulling them out of
 * any other group. It can also take over the scepter the evil king drops. KingScepter.TakeDamage
 * calls GiveScepter when this crab hits it; a coroutine mounts the scepter on leftArm, and an
 * achievement is recorded if not already achieved. Like EvilKingCrab, its HelpFriendsPls sends
 * every group member after an attacker with no distance check.
 */
using UnityEngine;
using System.Collections;
using Assets.Code.GameLogic.Things.Group;
using System.Collections.Generic;
using Assets.Code.Things;

namespace Assets.Code.GameLogic.Things.Crabs
{
    public class GreenKingCrab : GreenCrab
    {
        public Transform leftArm;

        public override void DealDamage(ActiveThing thing, float damage, DamageType type)
        {
            // Hitting an EggSphere deals no damage and calls no help.
            if (thing is EggSphere) return;
            base.DealDamage(thing, damage, type);
            HelpFriendsPls(thing);
        }

        public override void TakeDamage(float damage, LivingEntity Attacker, DamageType type)
        {
            base.TakeDamage(damage, Attacker, type);
            HelpFriendsPls(Attacker);
        }

        protected override void HelpFriendsPls(IEatable Attacker)
        {

            if (this.Group != null)
            {
                if (Attacker is LivingEntity && (Attacker as LivingEntity).IsBoss) return;

                foreach (LivingEntity item in this.Group.LivingEntityes)
                {
                    LivingEntity ent = item;
                    if (ent == null || (ent.state == State.Killing && !(ent.TargetToEat is Food)) || ent.IsContolledExternaly)
                        continue;
                    ent.state = State.Killing;
                    ent.TargetToEat = Attacker;
                }
            }
        }

        public override void Confront(ActiveThing other)
        {
            base.Confront(other);
			if (other is GreenCrab)
			{
                GreenCrab anotherCrab = other as GreenCrab;
                // A crab in another group is removed first, so the null check below lets the king
                // absorb it.
                if (anotherCrab.Group != Group && anotherCrab.Group != null) anotherCrab.Group.RemoveLivingEntity(anotherCrab);
				if (anotherCrab.Group == null)
				{
                    if (this.Group == null)
                    {
                        // The first recruit creates the group with the king as permanent leader
                        // and density intensity 0.75.
                        LivingEntityGroup.CreateGroup(anotherCrab, this);
                        this.Group.PermanentLeader = true;
                        this.Group.DensityIntensity = 0.75f;
                        this.Group.Leader = this;
                    }
					else
                    {
                        Group.AddLivingEntity(anotherCrab);
                        // Density grows with size: 5 members give 0.5.
                        Group.Density = Group.LivingEntityes.Count * 0.1f;
                    }
				}
			}
        }

        public void GiveScepter(KingScepter kingScepter)
        {
            StartCoroutine(scepterMovement(kingScepter));
            if (!SteamStatsAndAchievements.IsAchieved(SteamStatsAndAchievements.Achievement.ACH_CONQUEROR_CRAB2))
                SteamStatsAndAchievements.Achieve(SteamStatsAndAchievements.Achievement.ACH_CONQUEROR_CRAB2);
        }

        IEnumerator scepterMovement(KingScepter kingScepter)
        {
            // Unity's Destroy takes effect at the end of the frame. The rigidbody and collider are
            // dropped so physics cannot pull the scepter off the hand, then it is parented to
            // leftArm in a fixed local pose.
            Destroy(kingScepter.gameObject.GetComponent<Rigidbody>());
            kingScepter.enabled = false;
            kingScepter.GetComponent<Collider>().enabled = false;
            kingScepter.transform.parent = leftArm;
            kingScepter.transform.localScale = Vector3.one * 3.188416f;
            kingScepter.transform.localEulerAngles = new Vector3(344.62f, 0f, 123f);
            kingScepter.transform.localPosition = new Vector3(-0.77f, -0.44f, 0.5f);
            // Reapplies the same pose and disabled state after each of five end-of-frame and
            // fixed-update waits, overwriting changes made by other code in the frames right after
            // the handover.
            for (int i = 0; i < 5; ++i)
            {
                yield return new WaitForEndOfFrame();
                yield return new WaitForFixedUpdate();
                kingScepter.enabled = false;
                kingScepter.GetComponent<Collider>().enabled = false;
                kingScepter.transform.parent = leftArm;
                kingScepter.transform.localScale = Vector3.one * 3.188416f;
                kingScepter.transform.localEulerAngles = new Vector3(344.62f, 0f, 123f);
                kingScepter.transform.localPosition = new Vector3(-0.77f, -0.44f, 0.5f);
            }
            yield break;
        }

        #region UNET

        void UNetVersion() { }

        public override bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll)
        {
            bool wroteSyncVar = false;

            wroteSyncVar |= base.OnSerialize(writer, forceAll);

            return wroteSyncVar;
        }

        public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }

        #endregion
    }
}

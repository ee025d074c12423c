/*
 * Boss variant of EvilCrab that stays near its spawn point and gathers ungrouped evil crabs into a
 * group it permanently leads. On the instance with authority, FixedUpdate calls Active.Activate at
 * random while the group has fewer than 20 members and keeps steering back home. Its
 * HelpFriendsPls sends every group member after an attacker at any distance. On death the scepter
 * is dropped as a free physics object.
 */
using UnityEngine;
using Assets.Code.GameLogic.Things.Group;
using Assets.Code.Things;

namespace Assets.Code.GameLogic.Things.Crabs
{
    public class EvilKingCrab : EvilCrab
    {
        public KingScepter scepter;

        protected override void Awake()
        {
            base.Awake();
            // Spawn position; FixedUpdate turns the king back toward it every step.
            Home = transform.position;
        }

        public override void DealDamage(ActiveThing thing, float damage, DamageType type)
        {
            base.DealDamage(thing, damage, type);
            HelpFriendsPls(thing);
        }

        public override void TakeDamage(float damage, LivingEntity Attacker, DamageType type)
        {
            base.TakeDamage(damage, Attacker, type);
            HelpFriendsPls(Attacker);
        }

        /// <summary>
        /// Same as Crab's version but without the 3-unit distance filter, so the whole group
        /// responds.
        /// </summary>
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

        protected override void Start()
        {
            base.Start();
            // The scepter gets a new Rigidbody, is moved to the crab's parent so it stops
            // following the crab, and becomes collidable. KingScepter.TakeDamage can then hand it
            // over. scepter must be assigned.
            OnDeath += delegate
            {
                scepter.gameObject.AddComponent<Rigidbody>();
                scepter.enabled = true;
                scepter.transform.parent = transform.parent;
                scepter.GetComponent<Rigidbody>().isKinematic = false;
                scepter.GetComponent<Collider>().enabled = true;
            };
        }

        protected override void EatTarget()
        {
            base.EatTarget();
            // When the target is a crab, the group is also sent after it.
            if (TargetToEat is Crab)
                HelpFriendsPls(TargetToEat);
        }

        /// <summary>
        /// Crab and king versions of HelpFriendsPls return early for a boss attacker, so damage
        /// from the king recruits no one against it.
        /// </summary>
        public override bool IsBoss { get { return true; } }

        protected override void StayWithGroup()
        {
            // Вожак идёт куда хочет ^_^
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

			// Code below runs only on the instance with authority; base.FixedUpdate above still
			// runs everywhere.
			if (CustomNetworkManager.IsClient)
			{
				if (!this.hasAuthority)
				{
					return;
				}
			}
			else if (CustomNetworkManager.IsServer && !this.hasAuthority)
			{
				return;
			}

            if (!this.Dead)
            {
                // A float above 99 out of 0..100 gives roughly 1% per physics step.
                if (UnityEngine.Random.Range(0f, 100f) > 99f)
                {
                    if (this.Group == null || this.Group.LivingEntityes.Count < 20)
                        Active.Activate(this);
                }
            }

            // Runs every authoritative step, dead or alive, turning up to 2 degrees toward Home.
            TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(Home - Position, transform.up), 2f);
        }

        public override void Confront(ActiveThing other)
        {
            base.Confront(other);
			if (other is EvilCrab)
			{
                EvilCrab anotherCrab = other as EvilCrab;
				// Only crabs without a group join. The first one creates a group with the king as
				// permanent leader and density intensity 0.065.
				if (anotherCrab.Group == null)
				{
                    if (this.Group == null)
                    {
                        LivingEntityGroup.CreateGroup(anotherCrab, this);
                        this.Group.PermanentLeader = true;
                        this.Group.DensityIntensity = 0.065f;
                        this.Group.Leader = this;
                    }
					else
                    {
                        Group.AddLivingEntity(anotherCrab);
                    }
				}
			}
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

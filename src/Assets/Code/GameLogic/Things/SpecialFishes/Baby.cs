/*
 * Base for young fish that take on the look of a chosen adult fish and later turn into it.
 * Assigning AdultFish copies the adult's eye material and a tinted skin cached per adult name,
 * counts the baby in FishAmountList, and subscribes level, eat and death handlers. Once the level
 * reaches AdultLevel, the baby destroys itself and spawns the adult through NpcGenerator, carrying
 * over rotation, velocity, scale and player control. IsPlayersBaby ties the baby to the MyQuest
 * counters, which are adjusted on enable, disable, death and evolution. Start, Confront and
 * FindGroupBigDistance read the adult, so AdultFish must be set first.
 */
using Assets.Code.GameLogic.Audio;
using Assets.Code.GameLogic.Things.Group;
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.GameLogic.UI;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Generic;
using Assets.Code.Maps;
using Assets.Code.Things;
using Assets.Code.Things.Extensions;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;


namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Baby : Fish
    {
        LivingEntity _adultFish;
        [SerializeField]
        SkinnedMeshRenderer skin;
        [SerializeField]
        List<Eye> eyes;

        public int AdultLevel = 3;
        bool _adulted;
        public LivingEntity IsPlayersBaby { get; set; }
        #region SetAdult
        /// <summary>
        /// Shared by all babies and keyed by adult name: each name gets one tinted material,
        /// created on first use and never removed.
        /// </summary>
        static Dictionary<string, Material> _skinMaterials = new Dictionary<string, Material>();
        /// <summary>
        /// On a cache miss, this clones the skin's shared material and tints it with the _skinColor
        /// of the adult fish's eye material; later babies of the same adult reuse that clone.
        /// </summary>
        Material GetSkin(LivingEntity adult)
        {
            if (skin == null)
            {
                return null;
            }
            //Get Starea
            Material _mat = null;
            _skinMaterials.TryGetValue(adult.name, out _mat);
            if (_mat == null)
            {

                //Get Culoarea
                Color color = _adultFish.GetComponentInChildren<Eye>().DefaultMaterial.GetColor("_skinColor");

                //Creeaza skin nou
                _mat = (Material)Instantiate(skin.sharedMaterial);
                //Schimba Starea

                _mat.color = color;

                //Adauga in dictionar
                _skinMaterials.Add(adult.name, _mat);
            }
            return _mat;


        }
        public LivingEntity AdultFish
        {
            get
            {

                return _adultFish;
            }
            // Each assignment adds to the per-name count and subscribes the handlers again, so the
            // adult is assigned once per baby.
            set
            {
                _adultFish = value;
                SetSkin();
                if (!FishAmountList.ContainsKey(_adultFish.name))
                {
                    FishAmountList.Add(_adultFish.name, 0);
                }
                FishAmountList[_adultFish.name]++;
                // _adulted limits evolution to once, even if OnLevel fires again before the
                // deferred Destroy takes effect.
                OnLevel += i =>
                    {
                        if (!_adulted && i >= AdultLevel)
                        {
                            _adulted = true;
                            bool before = false;
                            // A baby still linked to a living player moves from the alive count to
                            // the evolved count. Clearing the link stops OnDisable from
                            // decrementing again, and the new adult gets SetMateDelay(90f).
                            if (IsPlayersBaby != null && IsPlayersBaby.enabled && !IsPlayersBaby.Dead)
                            {
                                IsPlayersBaby = null;
                                MyQuest.BabiesAlive--;
                                MyQuest.BabiesEvolved++;
                                before = true;

                            }
                            // Object.Destroy is deferred to the end of the frame, so the following
                            // lines can still read this baby's transform, rotation, velocity and
                            // scale.
                            UnityEngine.Object.Destroy(gameObject);
                            var plm = NpcGenerator.SpawnFinal(_adultFish, transform.position, false, Scale);
                            plm.transform.rotation = this.transform.rotation;
                            plm.TargetRotation = TargetRotation;
                            plm.rigidbody.velocity = this.rigidbody.velocity;
                            plm.Scale = Scale;
                            if (before)
                            {
                                plm.SetMateDelay(90f);
                            }

                            // When this is the player's fish, control passes to the adult: OnDeath
                            // subscribers are dropped, the current PlayerController is destroyed,
                            // a new one is added to the adult, and the adult starts at AdultLevel.
                            if (IsMyPlayer)
                            {
                                OnDeath = null;
                                UnityEngine.Object.Destroy(PlayerController.Instance);
                                plm.gameObject.AddComponent<PlayerController>();
                                plm.Level = AdultLevel;
                            }
                        }
                    };
                this.OnEat += (thing) =>
                    {

                        // Plays BabyEat0 or BabyEat1 and parents the sound to the baby so it
                        // follows it.
                        AudioSoundEffect asef = Monosingleton<Audiomanager>.Instance.PlaySoundEffect("BabyEat" + UnityEngine.Random.Range(0, 2), Position, 1f);
                        asef.transform.parent = transform;
                        asef.transform.localPosition = Vector3.zero;
                    };
                OnDeath += () =>
                    {
                        // Unlinking here stops the later OnDisable from counting the same death
                        // twice.
                        if (IsPlayersBaby != null && IsPlayersBaby.enabled && !IsPlayersBaby.Dead)
                        {
                            IsPlayersBaby = null;
                            MyQuest.BabiesAlive--;

                        }
                    };
            }
        }
        #endregion
        protected override void Start()
        {
            base.Start();
            // Only AI babies move at half speed; the player's baby keeps full MovemSpeed.
            if (!IsMyPlayer)
            {
                MovemSpeed *= 0.5f;
            }
            // A zero in the adult's SurvivalSettings keeps the field default of 3.
            if (AdultFish.SurvivalSettings.AdultLevel != 0)
            {
                AdultLevel = AdultFish.SurvivalSettings.AdultLevel;
            }
        }

        /// <summary>
        /// A baby never flees its adult's species; with no other fish or no adult set, it is never
        /// scared.
        /// </summary>
        public override bool ShouldGetScared(LivingEntity other)
        {
            if (other == null || AdultFish == null)
            {
                return false;
            }
            if (AdultFish.GetType() == other.GetType())
            {
                return false;
            }
            return base.ShouldGetScared(other);
        }

        protected override void SeekFoodLongDistance()
        {
        }
        /// <summary>
        /// In Survival, growth is boosted by half: 10 becomes 15.
        /// </summary>
        public override void Grow(float damage)
        {
            if (Gameplay.GM == Gameplay.Mode.Survival)
            {
                base.Grow(damage * 1.5f);
            }
            else
            {
                base.Grow(damage);
            }

        }
        protected override void Update()
        {
            base.Update();
            // Each frame there is a 50% Chance check; a baby that is not killing or idle and whose
            // stomach is under 0.75 switches to seeking food.
            if (Chance(50) && state != State.Killing && state != State.Idle)
            {
                if (Stomach < 0.75f)
                {
                    state = State.SeekingFood;
                }
            }
        }
        void OnEnable()
        {
            if (IsPlayersBaby != null && IsPlayersBaby.enabled && !IsPlayersBaby.Dead)
            {
                // Paired with the decrement in OnDisable, so a linked baby is counted only while
                // enabled.
                MyQuest.BabiesAlive++;

            }

        }
        protected override void OnDisable()
        {
            if (IsPlayersBaby != null && IsPlayersBaby.enabled && !IsPlayersBaby.Dead)
            {
                MyQuest.BabiesAlive--;
                IsPlayersBaby = null;
            }
        }

        protected virtual void SetSkin()
        {
            if (skin == null)
            {
                return;
            }
            // Searches inactive children too; this needs at least two entries in eyes, and both
            // get the adult's eye material.
            Eye eye = _adultFish.GetComponentInChildren<Eye>(true);
            eyes[0].DefaultMaterial = eye.DefaultMaterial;
            eyes[1].DefaultMaterial = eye.DefaultMaterial;
            skin.sharedMaterial = GetSkin(_adultFish);
        }

        protected override void Escape()
        {
            base.Escape();
        }
        public override void OnGotScared()
        {
            base.OnGotScared();
        }
        protected override void StayWithGroup()
        {
            // The leader sets direction for the group and does not follow it.
            if (Group.Leader == this)
            {
                return;
            }
            bool shouldRotate = false;

            //Daca e departat de lider mai mult de 1 metru, mergi catre el
            Vector3 GroupCenter = Center();
            // More than 1 from the group centre starts swimming, and more than 2 sprinting. Either
            // way the baby turns towards the centre.
            float mag = Vector3.Distance(Position, GroupCenter);
            if (mag > 1f)
            {
                shouldRotate = true;
                IsSwimming = true;
                if (mag > 2f)
                {
                    IsSprinting = true;
                }
            }

            //Daca mergi in directia opusa grupului, intoarce-te catre inceputul grupului. (doar atunci cand esti aproape de destinatia grupului)
            if (!shouldRotate && Vector3.Distance(Position, GroupCenter + Group.Direction) > Vector3.Distance(Position, GroupCenter - Group.Direction))
            {
                shouldRotate = true;
            }
            if (shouldRotate)
            {
                // Turns at most 15 degrees per call towards a point one group direction ahead of
                // the centre.
                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation((GroupCenter + Group.Direction) - Position), 15f);
            }
        }
        public override void Confront(ActiveThing other)
        {
            // Fish of the adult's species skip the base reaction.
            if (other.GetType() != _adultFish.GetType())
            {
                base.Confront(other);
            }
            // Joining is considered only while the baby has no group, either with an adult of its
            // species or with a baby of the same adult.
            bool toJoin = other.GetType() == _adultFish.GetType() && Group == null;
            if (other is Baby)
            {
                if (((Baby)other)._adultFish == _adultFish)
                {
                    if (Group == null)
                    {
                        toJoin = true;

                    }
                }
            }
            if (toJoin)
            {
                Fish f = other as Fish;
                // If the other fish is also ungrouped, a new pair group is made; otherwise the
                // baby joins the other's group only while it is unlocked and below
                // LivingEntityGroup.MAX.
                if (Group == null)
                {
                    if (f.Group == null)
                    {
                        Assets.Code.GameLogic.Things.Group.LivingEntityGroup.CreateGroup(this, f);
                    }
                    else if (f.Group.LivingEntityes.Count < LivingEntityGroup.MAX && !f.Group.Locked)
                    {
                        f.Group.AddLivingEntity(this);
                    }
                }
                else
                {
                    if (f.Group != null && !f.Group.Locked && !Group.Locked && f.Group.LivingEntityes.Count + ((Group == null) ? 0 : Group.LivingEntityes.Count) <= LivingEntityGroup.MAX)
                    {
                        Assets.Code.GameLogic.Things.Group.LivingEntityGroup.MergeGroups(Group, f.Group);
                    }
                }
            }
        }
        public override void TakeDamage(float damage, LivingEntity Attacker, Assets.Code.LivingEntity.DamageType type)
        {

            base.TakeDamage(damage, Attacker, type);
        }
        protected override void FindGroupBigDistance()
        {
            // No long-distance grouping on corridor maps or when MakeGroups is off.
            if (Map.Instance.IsKoridor)
            {
                return;
            }
            if (!MakeGroups)
            {
                return;
            }
            //Sa nu poata face group
            if (UnityEngine.Random.Range(0, 100f) > 97f)
            {
                if (Group == null)
                {
                    if (Branch != null)
                    {
                        List<ActiveThing> aths = Branch.ObjectsVisible;
                        for (int i = 0; i < aths.Count && Group == null; i++)
                        {
                            Fish f = aths[i] as Fish;
                            if (f != null)
                            {
                                if (f.GetType() == _adultFish.GetType())
                                {
                                    if (f.Group == null)
                                    {
                                        Assets.Code.GameLogic.Things.Group.LivingEntityGroup.CreateGroup(this, f);
                                    }
                                    else if (f.Group.LivingEntityes.Count < LivingEntityGroup.MAX && !f.Group.Locked)
                                    {
                                        f.Group.AddLivingEntity(this);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Matches the increment made when AdultFish was assigned.
            if (_adultFish != null)
                FishAmountList[_adultFish.name]--;
        }

        private void UNetVersion()
        {
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool flag = false;
            return base.OnSerialize(writer, forceAll) || flag;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
    }

    /// <summary>
    /// Angler baby: plain Baby behaviour, with no extra synced state.
    /// </summary>
    public class BabyAngler : Baby
    {
        private void UNetVersion()
        {
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool flag = false;
            return base.OnSerialize(writer, forceAll) || flag;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
    }
}

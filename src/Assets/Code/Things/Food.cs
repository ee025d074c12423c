/*
 * The base for edible things. It keeps a static registry of live food, announces each new one
 * through OnFoodAppeared, and on death either leaves the body whole to be sucked in or breaks it
 * into smaller food. FixedUpdate throttles the inherited physics update. BreakIntoMeat spawns the
 * SplitsInto pieces and removes this object, and OnValidate keeps BonusValue equal to the worth of
 * the pieces it splits into.
 */
using Assets.Code.GameLogic;
using Assets.Code.GameLogic.Things;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Generic;
using Assets.Code.Maps;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Code.Things
{
    public class Food : ActiveThing
    {

        [Range(0, 30)]
        public float BonusValue = 1;

        public bool CanBeSuckedIn;

        public bool CanBeSuckedInSurvival;
        
        public List<Food> SplitsInto;

        public List<SimpleFood> SplitsIntoSF;


        public List<GameLogic.Things.SpecialFishes.Predator> PredatorsAround;

        /// <summary>
        /// Start fills it and OnDestroy empties it, so it holds only food that has started and not
        /// yet been destroyed.
        /// </summary>
        public static HashSet<Food> AllFood = new HashSet<Food>();

        public static event Action<Food> OnFoodAppeared;

        private float _lastTimeUpdated;

        public float DevouringPenalty;
        
        protected override void Start()
        {
            base.Start();
            AllFood.Add(this);
            rigidbody = GetComponent<Rigidbody>();
            if(OnFoodAppeared != null)
            {
                OnFoodAppeared(this);
            }
            RecalculatePositionUpdate();
            OnDeath += () =>
            {
                // In a networked session only the copy with authority breaks the food, so the
                // pieces are spawned once.
                if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer)
                {
                    if (!hasAuthority)
                    {
                        return;
                    }
                }
                if(Dead)
                {
                    // Survival mode reads CanBeSuckedInSurvival and every other mode reads
                    // CanBeSuckedIn. Food that can be sucked in stays whole.
                    if (Gameplay.GM == Gameplay.Mode.Survival ? !CanBeSuckedInSurvival : !CanBeSuckedIn)
                    {
                        BreakIntoMeat();
                    }
                }
            };
        }

        protected override void FixedUpdate()
        {
            // base.FixedUpdate runs once per 0.2 s, which is every 10th step at a 0.02 s fixed
            // step. Subclass code placed after the base call still runs on every step.
            _lastTimeUpdated -= Time.fixedDeltaTime;
            if (_lastTimeUpdated > 0)
            {
                return;
            }
            _lastTimeUpdated = 0.2f;
            base.FixedUpdate();
        }


        public override void BreakIntoMeat()
        {
            if (SplitsInto.Count > 0)
            {
                
                // Only copies move the offset forward, so they are placed along Forward at -0.5,
                // -0.3 and -0.1 times Scale. At Scale 2 that is 1.0 and 0.6 units behind.
                float iteration = -0.5f;

                List<Food> foods = new List<Food>();

                foreach (Food food in SplitsInto)
                {
                    Food f = food;

                    // Pieces that are already children of this object are switched on and reused
                    // rather than copied.
                    if (f.transform.parent == transform)
                    {
                        f.gameObject.SetActive(true);
                        foods.Add(f);
                    }
                    else
                    {
                        f = Instantiate(food.gameObject, Position + Forward * Scale * iteration, transform.rotation).GetComponent<Food>();
                        iteration += 0.2f;
                        foods.Add(f);
                    }
                    // Moving pieces to this object's parent keeps them alive when Remove takes
                    // this object away.
                    f.gameObject.transform.parent = transform.parent;

                    NpcGenerator.NetworkSpawn(f);
                }

                OnDestroyToFood(foods);
                Remove();
            }
        }
        void OnValidate()
        {
            // This runs in the editor and sums absolute values, so pieces worth 2 and -3 give 5.
            // When SplitsInto has entries, its sum replaces the SplitsIntoSF sum.
            if (SplitsIntoSF.Count > 0)
            {
                BonusValue = 0;

                foreach (SimpleFood food in SplitsIntoSF)
                {
                    if (food.transform.parent == transform)
                    {
                        BonusValue += Mathf.Abs(food.GetExpValue());
                    }
                    else
                    {
                        BonusValue += Mathf.Abs(food.GetExpValue());
                    }
                }
            }

            if (SplitsInto.Count > 0)
            {
                BonusValue = 0;

                foreach (Food food in SplitsInto)
                {
                    if (food.transform.parent == transform)
                    {
                        BonusValue += Mathf.Abs(food.BonusValue);
                    }
                    else
                    {
                        BonusValue += Mathf.Abs(food.BonusValue);
                    }
                }
            }
        }
        public override float GetExpValue()
        {
            return BonusValue;
        }

        /// <summary>
        /// Shrimp reads this to set its swim animation speed. Nothing in Food writes it.
        /// </summary>
        public float Magnitude { get; set; }


        protected override void OnDestroy()
        {
            base.OnDestroy();
            AllFood.Remove(this);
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

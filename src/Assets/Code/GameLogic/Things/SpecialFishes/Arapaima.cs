/*
 * Boss predator that breathes through the AirBreathing component on the same object. It surfaces
 * when oxygen runs low and dives when full, and each successful eat cast costs some oxygen and
 * releases bubbles. Breathing also bursts bubbles from the emitters. Its hunt lunges only when the
 * target is close and it has energy, with a two-second timer that drops the target if no bite
 * landed. Dying on the river scene to the local player grants the arapaima achievement.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Code.GameLogic.Things;
using Assets.Code.GameLogic.Things.Actions;
using Assets.Code.Things;
using Assets.Code.UI;
using UnityEngine;
using Meat = Assets.Code.Things.Foods.Meat;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Arapaima : Predator
    {
        public List<ParticleSystem> bubbleEmitters;

        /// <summary>
        /// Fetched in Start; RandomMovement, EatTarget and the eat callback all read it, so the
        /// component must be present.
        /// </summary>
        private AirBreathing breathing;

        public override bool IsBoss { get { return true; } }

        /// <summary>
        /// Static and set on quit, so the death handler does nothing while the application shuts
        /// down.
        /// </summary>
        private static bool isShuttingDown = false;
        void OnApplicationQuit()
        {
            isShuttingDown = true;
        }

        public override bool ShouldGetScared(LivingEntity other)
        {
            return false;
        }

        protected override void Start()
        {
            base.Start();
            breathing = GetComponent<AirBreathing>();
            // Starts one emit coroutine per emitter, and each coroutine itself pulses every
            // emitter three times with one particle, 25 ms apart.
            breathing.OnBreathe += () => {
                foreach(var em in bubbleEmitters)
                    StartCoroutine(emit(3, 1, 0.025f));
            };
            

            OnDeath += () =>
            {
                if (LoadingScreen.SceneName != "River map" || isShuttingDown)
                    return;
                
                // Grants the achievement only when the last damage came from the local player's
                // current entity and it isn't already achieved.
                if (PlayerController.Instance != null && PlayerController.Instance.CurrentLivingEntity != null 
					&& LastDamage != null && LastDamage == PlayerController.Instance.CurrentLivingEntity 
					&& !SteamStatsAndAchievements.IsAchieved(SteamStatsAndAchievements.Achievement.ACH_ARAPAIMA))
                {
                    SteamStatsAndAchievements.Achieve(SteamStatsAndAchievements.Achievement.ACH_ARAPAIMA);
                }
            };

            OnCast += (ThingAction.Type type ,bool bol) => {
                // On a successful Eat cast with oxygen above 0.9, it costs 0.1 oxygen (0.95
                // becomes 0.85) and bursts bubbles.
                if(bol && type ==ThingAction.Type.Eat)
                    if(breathing.Oxygen > 0.9f){
                        breathing.Oxygen-=0.1f;
                        emitBubbles();
                    }
            };
        }

        /// <summary>
        /// Emits on every emitter, waits, then starts a fresh coroutine with one fewer pulse, so
        /// times = 3 gives three pulses.
        /// </summary>
        IEnumerator emit(int times, int count, float delay)
        {
            for (int i = 0; i < bubbleEmitters.Count; i++)
            {
                bubbleEmitters[i].Emit(count);
            }

            yield return new WaitForSeconds(delay);
            times--;
            if(times > 0)
                StartCoroutine(emit(times, count, delay));
        }

        void emitBubbles()
        {
            // Ten pulses of ten particles each.
            StartCoroutine(emit(10, 10, 0.025f));
        }

        protected override void FindTargetToEat()
        {
            if (View != null)
            {
                for (var i = 0; i < View.thingsIn.Count; i += 1)
                {
                    ActiveThing thing = View.thingsIn[i];
                    // Skips its own species and babies.
                    if (thing.GetType() == GetType() || thing is Baby)
                        continue;
                    // && binds tighter than ||: this matches either a swallowable living thing
                    // above 30% of its own scale, or meat with BonusValue over 30. StartHunting is
                    // called for every match, not just the first.
                    if (CanBeSwallowedWhole(thing) && thing.Scale > Scale * 0.3f && thing is LivingEntity || thing is Meat && (thing as Meat).BonusValue > 30)
                    {
                        StartHunting(thing);
                    }
                }
            }
        }

        protected override void RandomMovement(float ACTION = 1)
        {
            base.RandomMovement(ACTION);

            // About a 10% chance per call. Below 0.6 oxygen it pitches up 40° and swims; above
            // 0.985 it pitches down 45°. Dividing z by 3 damps the roll.
            if (Chance(10f))
            {
                var eulerAngles = TargetRotation.eulerAngles;
                if (breathing.Oxygen < 0.6f)
                {
                    IsSwimming = true;
                    TargetRotation = Quaternion.Euler(-40, eulerAngles.y, eulerAngles.z / 3);
                }
                else if (breathing.Oxygen > 0.985f)
                {
                    TargetRotation = Quaternion.Euler(45, eulerAngles.y, eulerAngles.z / 3);
                }
            }
        }

        private bool goingIn;

        public override void StartHunting(IEatable t)
        {
            base.StartHunting(t);
            // Each new target starts without a lunge in progress.
            goingIn = false;
        }

        Coroutine c;
        protected override void EatTarget()
        {
            if (TargetToEat != null && TargetToEat.GetRigidbody != null)
            {
                // Enabled targets, food, or a target already bitten into go to the base eating
                // logic.
                if (TargetToEat.Enabled || TargetToEat is Food || BittenInto == TargetToEat)
                {
                    base.EatTarget();
                    return;
                }
                else if(breathing.Oxygen < .5f && !goingIn)
                {
                    RandomMovement();  
                    StopHunting(TargetToEat);
                    return;
                }

                Vector3 diff = TargetToEat.Position - Position;
                float dist = diff.magnitude;
                float a = Vector3.Angle(Forward, (TargetToEat.Position - Position));
                // Far away (over 7) or off-angle (over 25°), it swims without sprinting and turns
                // by a ninth of its rotation speed on 70% of calls.
                if (dist > 7 || a > 25)
                {
                    IsSprinting = false;

                    IsSwimming = true;
                    if (Chance(70f))
                    {   
                        TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(diff, Vector3.up), FixedRoatationSpeed() / 9f);
                    }
                }

                // The lunge starts within 9 units at energy above 0.9. The timer drops the target
                // after 2 seconds unless it was bitten; c allows only one timer at a time and is
                // cleared when it fires.
                if (dist < 9 && Energy > 0.9f && !goingIn)
                {
                    goingIn = true;
                    if(c == null)
                        c = RunOnUnity.RunDelayed(2f, () => { if (this != null && TargetToEat != null && BittenInto != TargetToEat) StopHunting(TargetToEat); 
                        c = null; });
                }

                if (goingIn)
                {

                    if (Action == null || (!Action.gameObject.activeSelf && BittenInto == null))
                    {
                        Cast(ConsumeAction);
                    }
                    // Leads the target by velocity × dist/15: at distance 6 and speed 5, the aim
                    // point moves 2 units ahead.
                    TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(diff + TargetToEat.GetRigidbody.velocity * dist / 15f, Upward), FixedRoatationSpeed());
                    IsSprinting = true;
                    IsSwimming = true;

                }
                // While the target is inside the eater trigger and an action exists, it keeps
                // casting the consume action.
                if (_eater.thingsIn.Contains(TargetToEat) && Action != null)
                {
                    Cast(ConsumeAction);
                }
            }
        }
    }
}

/*
 * Dolphin behaviour: one race value is shared by every dolphin and drives the look of them all.
 * Setting WorldwideRace starts a one-second colour fade on the shared dolphin material. Each
 * dolphin's Update sees that its cached race differs and starts its own one-second blend-shape
 * morph. Both coroutines run on the RunOnUnity singleton rather than on the dolphin. The class
 * also adds sardine hunting, an ability trigger for close prey, and a group-following rule.
 */
using Assets.Code.GameLogic.Things;
using Assets.Code.Generic;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Dolphin : Predator
    {
        /// <summary>
        /// Shared by all dolphins. Written only through WorldwideRace so that the colour fade
        /// starts.
        /// </summary>
        public static Race _worldwideRace;
        /// <summary>
        /// The colour-fade coroutine in progress, kept so that a new race change can stop it before
        /// starting another one.
        /// </summary>
        private static Coroutine _wc;

        /// <summary>
        /// Last race this dolphin has morphed toward. Update compares it with the shared value to
        /// detect a change.
        /// </summary>
        private Race _myRace;
        public SkinnedMeshRenderer SkinnedMeshRenderer;

        public enum Race
        {
            Bottlenose, Shortbeaked, Heaviside
        }

        public static Dolphin.Race WorldwideRace
        {
            get
            {
                return Dolphin._worldwideRace;
            }
            set
            {
                if (Dolphin._worldwideRace != value)
                {
                    // Mathf.Repeat keeps the index within 0..2.99, so the int cast gives 0–2. For
                    // example, 2 stays 2 (Heaviside), while 3 wraps to 0.01 and becomes 0
                    // (Bottlenose).
                    Dolphin._worldwideRace = (Race)(int)Mathf.Repeat((float)(int)value, 2.99f);
                    // Stopping the old fade stops two coroutines from writing _Color to the same
                    // material at once.
                    if (Dolphin._wc != null)
                        Monosingleton<RunOnUnity>.Instance.StopCoroutine(Dolphin._wc);
                    Dolphin._wc = Monosingleton<RunOnUnity>.Instance.StartCoroutine(Dolphin.ChangeGlobalRace(AutoSerializedAsset<MaterialManager>.Instance.DolphinMaterial));
                }
            }
        }

        /// <summary>
        /// Fades the material's _Color from its current value to the race colour: red for
        /// Bottlenose, green for Heaviside, blue for Shortbeaked. The Lerp factor is the elapsed
        /// unscaled seconds, so at 0.5 s the colour is halfway, and pausing time-scale does not
        /// stall it.
        /// </summary>
        private static System.Collections.IEnumerator ChangeGlobalRace(Material sharedMaterial)
        {
            float start = Time.unscaledTime;
            Color nextColor = new Color();
            Color oldColor = sharedMaterial.GetColor("_Color");
            switch (Dolphin._worldwideRace)
            {
                case Dolphin.Race.Bottlenose:
                    nextColor = new Color(1f, 0.0f, 0.0f);
                    break;
                case Dolphin.Race.Heaviside:
                    nextColor = new Color(0.0f, 1f, 0.0f);
                    break;
                case Dolphin.Race.Shortbeaked:
                    nextColor = new Color(0.0f, 0.0f, 1f);
                    break;
            }
            while ((double)Time.unscaledTime - (double)start < 1.0)
            {
                // The material may be destroyed while the fade runs, so the loop checks it on
                // every frame.
                if ((Object)sharedMaterial == (Object)null)
                    yield break;
                sharedMaterial.SetColor("_Color", Color.Lerp(oldColor, nextColor, Time.unscaledTime - start));
                yield return (object)new WaitForEndOfFrame();
            }
            // Sets the exact target colour, because the last frame in the loop usually stops short
            // of a factor of 1.
            sharedMaterial.SetColor("_Color", nextColor);
            yield break;
        }

        protected override void Start()
        {
            base.Start();
            // Blend shape 0 follows Scale, clamped: Scale 0.5 gives weight 100, Scale 1 gives 50,
            // and Scale 1.5 or more gives 0. Subscribing to OnScale keeps it current, and the next
            // line applies it once at spawn.
            this.OnScale += (System.Action<float>)(f => this.SkinnedMeshRenderer.SetBlendShapeWeight(0, Mathf.Lerp(100f, 0.0f, this.Scale - 0.5f)));
            this.SkinnedMeshRenderer.SetBlendShapeWeight(0, Mathf.Lerp(100f, 0.0f, this.Scale - 0.5f));
        }

        protected override void Update()
        {
            base.Update();
            if (this._myRace != Dolphin.WorldwideRace)
            {
                this._myRace = Dolphin.WorldwideRace;
                this.ChangeRace();
            }
            // Every dolphin reads these keys, but after the first one sets the race in a frame,
            // the others pass the same value and the setter ignores it.
            if (Input.GetKeyDown(KeyCode.Alpha1))
                Dolphin.WorldwideRace = Dolphin.Race.Bottlenose;
            if (Input.GetKeyDown(KeyCode.Alpha2))
                Dolphin.WorldwideRace = Dolphin.Race.Heaviside;
            if (Input.GetKeyDown(KeyCode.Alpha3))
                Dolphin.WorldwideRace = Dolphin.Race.Shortbeaked;
        }

        private void ChangeRace()
        {
            Monosingleton<RunOnUnity>.Instance.StartCoroutine(Dolphin.ChangeMyRace(this.SkinnedMeshRenderer));
        }

        /// <summary>
        /// Moves blend shape 1 toward 100 for Heaviside and shape 2 toward 100 for Shortbeaked, and
        /// both toward 0 for Bottlenose. The speed is 100 per unscaled second, so a full 0→100
        /// swing fits the one-second window.
        /// </summary>
        public static System.Collections.IEnumerator ChangeMyRace(SkinnedMeshRenderer r)
        {
            float start = Time.unscaledTime;
            while ((double)Time.unscaledTime - (double)start < 1.0)
            {
                if ((Object)r == (Object)null)
                    yield break;
                r.SetBlendShapeWeight(1, Mathf.MoveTowards(r.GetBlendShapeWeight(1), Dolphin.WorldwideRace == Dolphin.Race.Heaviside ? 100f : 0.0f, Time.unscaledDeltaTime * 100f));
                r.SetBlendShapeWeight(2, Mathf.MoveTowards(r.GetBlendShapeWeight(2), Dolphin.WorldwideRace == Dolphin.Race.Shortbeaked ? 100f : 0.0f, Time.unscaledDeltaTime * 100f));
                yield return (object)new WaitForEndOfFrame();
            }
            yield break;
        }

        public override bool CanEatThisTing(ActiveThing thing)
        {
            if (thing is Things.Foods.Sardine)
                return true;
            else return base.CanEatThisTing(thing);
        }
        /// <summary>
        /// The dolphin follows the group only while it is neither idle nor killing and is not the
        /// leader itself.
        /// </summary>
        protected override void StayWithGroup()
        {
            if (state == State.Killing || state == State.Idle)
                return; // Se estiver interessado em caçar, ignora grupo.

            if (Group.Leader == this || Group.Leader == null)
                return; //Se ele mesmo for o líder.

            bool needSwim = false;
            float offset = (Group.Center - Position).sqrMagnitude;
            // A squared distance is compared with 10*Scale: at Scale 1 the dolphin swims back once
            // it is more than about 3.16 units from the centre.
            if (offset > 10f * Scale)
            { //Se estiver longe do grupo
                needSwim = true;
                IsSwimming = true;
            }
            else IsSwimming = false;

            // The dolphin is nearer the point one unit behind the leader than the one in front of
            // it, so it is behind the leader and must catch up.
            if (!needSwim && (Vector3.Distance(Position, Group.Leader.Position + Group.Leader.Forward) >
                              Vector3.Distance(Position, Group.Leader.Position - Group.Leader.Forward)))
            {
                needSwim = true; // Se não está na mesma direção, nada.
            }

            if (needSwim)
            {
                // Turns at most 30 degrees per call toward a point one group-direction step ahead
                // of the centre.
                TargetRotation = Quaternion.RotateTowards(TargetRotation,
                    Quaternion.LookRotation(Group.Center + Group.Direction - Position),
                    30);
            }
        }
        protected override void DecisionEatingBehaviour(float currentAngle, float attackangle, float distance, Vector3 differenceVector)
        {
            // Fires the ability only when the cooldown is ready, the target is a sardine or
            // (passing Chance(0.3f)) a living thing under half the dolphin's scale, and it is
            // within 4*Scale. The base decision then runs in every case.
            if (ActiveCooldown <= 0.01f)
            {
                if (TargetToEat is Things.Foods.Sardine ||
                    (TargetToEat is LivingEntity && TargetToEat.GetScale < Scale * 0.5 && Chance(0.3f)))
                {
                    if (distance < 4f*Scale)
                    {
                        Active.Activate(this);
                    }
                }
            }
            base.DecisionEatingBehaviour(currentAngle, attackangle, distance, differenceVector);
        }
    }
}

/*
 * Attaches a biting creature to whatever it bit using Unity physics joints and sets up how and
 * when that hold ends. CreateBiteJoint sends SimpleFood to a kinematic child hinge with a fixed
 * break force, and sends every other target to a hinge on the biter whose break force grows with a
 * holding time worked out from mouth, skin, size and species. CreateTentacleJoint uses an
 * unbreakable spring joint instead. All three paths get their anchors from GetHitResult and end
 * the hold through the biter's bittenCoroutine, which is stopped and restarted on Map.Instance so
 * that only one DestroyBite timer runs per biter.
 */
using System.Collections.Generic;
using Assets.Code.GameLogic.Audio;
using Assets.Code.GameLogic.Things;
using Assets.Code.GameLogic.Things.Crabs;
using Assets.Code.GameLogic.Things.Octopuses;
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Generic;
using Assets.Code.Maps;
using Assets.Code.Things;
using Assets.Code.Things.Extensions;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Actions
{
    public static class ActionUtils
    {
        /// <summary>
        /// Links a squid to its target with a short spring joint (slack 0 to 0.1) rather than a
        /// hinge. The break force is infinite, so the joint never snaps under load and only the
        /// DestroyBite timer or other code can release it. Both Bitten lists are updated before the
        /// joint exists, so the target's OnGotBitten handler already sees the new link.
        /// </summary>
        public static void CreateTentacleJoint(Squid bitter, ActiveThing bittenThing, Eater _eater, List<ActiveThing> Bitten, out Joint _joint, bool mediumDetail, ref Vector3[] vector3s)
        {
            var holdingTime = 10f;

            Bitten.Add(bittenThing);
            bittenThing.Bitten.Add(bitter);
            if (bittenThing.OnGotBitten != null)
                bittenThing.OnGotBitten(bitter);

            var hitResult = GetHitResult(bitter, bittenThing, _eater);

            _joint = bitter.gameObject.AddComponent<SpringJoint>();
            _joint.autoConfigureConnectedAnchor = false;
            _joint.anchor = hitResult.anchor;
            _joint.enableCollision = true;
            _joint.connectedAnchor = hitResult.connectedAnchor;
            _joint.axis = new Vector3(.9f, 1f, .9f);
            (_joint as SpringJoint).minDistance = 0f;
            (_joint as SpringJoint).maxDistance = 0.1f;
            (_joint as SpringJoint).spring = 5f;
            _joint.breakForce = float.PositiveInfinity;
            _joint.connectedBody = bittenThing.rigidbody;

            var food = bittenThing as LivingEntity;
            if (food != null) food.CurrentSpeed *= .9f;

            // Externally controlled biters holding food or a dead target get no timer here, so the
            // hold lasts until something else ends it.
            if (!((bittenThing is Assets.Code.Things.Food || bittenThing.Dead) && bitter.IsContolledExternaly))
            {
                if (bitter.bittenCoroutine != null)
                    Map.Instance.StopCoroutine(bitter.bittenCoroutine);
                bitter.bittenCoroutine = bitter.DestroyBite(holdingTime);
                Map.Instance.StartCoroutine(bitter.bittenCoroutine);
            }

            // Food that cannot be sucked in always gets a timer. If the block above already
            // started one, it is stopped first, so only the newest timer runs.
            if (bittenThing is Assets.Code.Things.Food && !(bittenThing as Assets.Code.Things.Food).CanBeSuckedIn)
            {
                if (bitter.bittenCoroutine != null)
                    Map.Instance.StopCoroutine(bitter.bittenCoroutine);
                bitter.bittenCoroutine = bitter.DestroyBite(holdingTime);
                Map.Instance.StartCoroutine(bitter.bittenCoroutine);
            }

            // Wound decals appear only above graphics quality 1 and only on high-detail targets.
            // The decal is projected from the eater toward the target's centre, at 50–90% of the
            // eater's scaled radius.
            if (Assets.Code.GameLogic.UI.Settings.Graphics.Quality > 1 && bittenThing is LivingEntity)
            {
                var thing = (bittenThing as LivingEntity);
                if (thing.HighDetail)
                    thing.WoundDecals.AddProjector((bittenThing.transform.position - _eater.transform.position).normalized,
                        _eater.transform.position, _eater.transform.lossyScale * _eater.Radius * Random.Range(.5f, .9f),
                       bitter.transform.up, -1);
            }

            bitter.OpenMouthAnim = 0;
        }
        /// <summary>
        /// Entry point for ordinary bites. A fixedTime above zero replaces the computed holding
        /// time; the default of -1 keeps the computed value.
        /// </summary>
        public static void CreateBiteJoint(LivingEntity bitter, IEatable bittenThing, Eater _eater, List<ActiveThing> Bitten, out Joint _joint, bool mediumDetail, float fixedTime = -1, bool doWounds = true)
        {
            if (bittenThing is SimpleFood)
                _createSimpleFoodJoint(bitter, bittenThing as SimpleFood, _eater, out _joint, fixedTime);
            else _createBiteJoint(bitter, bittenThing as ActiveThing, _eater, Bitten, out _joint, mediumDetail, fixedTime, doWounds);
        }
        private static void _createBiteJoint(LivingEntity bitter, ActiveThing bittenThing, Eater _eater, List<ActiveThing> Bitten, out Joint _joint, bool mediumDetail, float fixedTime = -1, bool doWounds = true)
        {
            // axisW is adjusted below but never passed to the joint.
            float axisW = 0.2f;

            // The holding time is built up by multiplying and adding the factors below. With no
            // bonus, outside Survival, teeth on scale gives 3 × 0.75 = 2.25 s, and the break force
            // for a biter of scale 1 is then 125 × 1 × 2.25 = 281.25.
            float holdingTime = 3f + bitter.BonusBiteHold;
            if (Gameplay.GM == Gameplay.Mode.Survival)
                holdingTime *= 1.5f;//Survival mode

            if (bitter is Shark)
                Monosingleton<Audiomanager>.Instance.PlaySoundEffectMixer("bite_shark_0" + Random.Range(1, 5), bitter.transform.position, 1, false, "bite_shark", 0f);

            if (bitter is Squid || bitter is Octopus)
                Monosingleton<Audiomanager>.Instance
                    .PlaySoundEffectMixer("bite_tentacles_0" + Random.Range(1, 6), bitter.transform.position, 1, false, "bite_tentacles", 0f);

            // The sound name is built from mouth and skin. For teeth on a skin not listed, the
            // skin part stays empty. Such names are only played if ContainsClip finds them,
            // further down.
            string sound = string.Empty;

            if (bitter.Mouth == ActiveThing.MouthType.Teeth)
            {
                if (bittenThing.Skin == ActiveThing.SkinType.Fur)
                    sound = "leather";
                else if (bittenThing.Skin == ActiveThing.SkinType.Scale)
                    sound = "scale";
                else if (bittenThing.Skin == ActiveThing.SkinType.Plate)
                    sound = "plate_armor";
                // Random.Range with int arguments excludes its upper bound, so this picks variant
                // 01 to 06.
                sound = string.Format("bite_teeth_vs_{0}_0{1}", sound, Random.Range(1, 7));
            }
            else if (bitter.Mouth == ActiveThing.MouthType.Beak)
            {
                if (bittenThing.Skin == ActiveThing.SkinType.Plate)
                    sound = "plate_armor";
                sound = string.Format("bite_beak_vs_{0}_0{1}", sound, Random.Range(1, 7));
            }
            else sound = "on_player_criticaly_wounded_0" + Random.Range(1, 4);

            float soundVolume = .5f;

            // A beak is cut twice, by 0.33 here and by 0.15 below, so 3 s becomes about 0.15 s
            // before any species bonus.
            if (bitter.Mouth == ActiveThing.MouthType.Empty
                || bitter.Mouth == ActiveThing.MouthType.Beak)
                holdingTime *= .33f;

            if (bitter.Mouth == ActiveThing.MouthType.Teeth && bittenThing.Skin == ActiveThing.SkinType.Fur)
                soundVolume += .3f;

            if (bitter.Mouth == ActiveThing.MouthType.Beak)
            {
                holdingTime *= .15f;

                if (bittenThing.Skin == ActiveThing.SkinType.Plate)
                    soundVolume += .3f;

                if (mediumDetail && !(bittenThing is PirateCoin))
                {
                    var effect = Monosingleton<Audiomanager>.Instance.PlaySoundEffectMixer("crab_attack_0" + Random.Range(1, 4),
                        bittenThing.Position, 0.5f, false, "crab_attack", 0);
                    effect.maxDistance = 4 + bitter.Scale * 5;
                    effect.Pitch = Mathf.Clamp((0.5f + bitter.AttackSpeed * 0.5f) / (bittenThing.Scale / bitter.Scale), 0.8f, 2f);
                    effect.transform.parent = bittenThing.transform;
                }
            }

            if (bittenThing.Skin == ActiveThing.SkinType.Scale && bitter.Mouth == ActiveThing.MouthType.Teeth)
            {
                axisW -= .3f;
                holdingTime *= .75f;
            }

            if (bittenThing.Skin == ActiveThing.SkinType.Plate && bitter.Mouth == ActiveThing.MouthType.Teeth)
            {
                // Both size checks can apply. A plated target more than 1.2 larger than the biter
                // quarters the time before the final 0.33 cut, so 3 s ends up at about 0.25 s.
                if (bittenThing.Scale - bitter.Scale > .6f)
                    holdingTime *= .5f;
                if (bittenThing.Scale - bitter.Scale > 1.2f)
                    holdingTime *= .5f;
                // Random.Range(0, 100) > 50 holds for 51–99, so this 0.7 cut happens about 49% of
                // the time.
                if (bitter.Scale - bittenThing.Scale < .6f && Random.Range(0, 100) > 50)
                    holdingTime *= .7f;

                holdingTime *= .33f;
            }


            if (bitter && bitter is PirateCrab && bitter.IsMyPlayer)
                if (bittenThing is PirateCoin)
                {
                    Monosingleton<Audiomanager>.Instance.PlaySoundEffectMixer("crab_coin_pickup_0" + Random.Range(1, 3),
                        1f, "crab_coin_pickup", 0);
                }

            // A pirate crab holding a coin or rum gets an effectively endless hold, though the
            // Crab check below still adds 5 to it.
            if (bitter is PirateCrab)
                if (bittenThing is PirateCoin || bittenThing is Rum)
                    holdingTime = 999999;
            if (bitter is Crab)
                holdingTime += 5;

            if (bitter is Megalograptus || bitter is CuttleFish)
                holdingTime += 10;
            if (bittenThing is EggSphere)
                holdingTime += 30;

            // The target is registered on both sides before the joint is made, so the target's
            // OnGotBitten handler already sees it as bitten. The break handler further down undoes
            // both registrations.
            Bitten.Add(bittenThing);
            bittenThing.Bitten.Add(bitter);
            if (bittenThing.OnGotBitten != null)
                bittenThing.OnGotBitten(bitter);

            // fixedTime overrides every adjustment above; zero or negative keeps the computed
            // value.
            if (fixedTime > 0)
                holdingTime = fixedTime;

            var r = GetHitResult(bitter, bittenThing, _eater);

            // Sound pitch rises with attack speed and falls as the target gets larger than the
            // biter, clamped to 0.8–2.
            if (mediumDetail && Monosingleton<Audiomanager>.Instance.ContainsClip(sound))
            {
                var effect = Monosingleton<Audiomanager>.Instance
                    .PlaySoundEffectMixer(sound, bittenThing.Position, soundVolume, false, "fish_attack", 0f);
                effect.maxDistance = 4 + bitter.Scale * 5;
                effect.Pitch = Mathf.Clamp((0.5f + bitter.AttackSpeed * 0.5f) / (bittenThing.Scale / bitter.Scale), 0.8f, 2f);
                effect.transform.parent = bitter.transform;
            }

            // This assignment replaces any earlier OnDestroyJoint handler. When the joint is
            // destroyed, it leaves a blood effect parented to the target. The effect sits at the
            // full anchor for a nice hit and halfway otherwise, is scaled up with the
            // biter-to-target size ratio, and faces from the target's anchor toward the biter's
            // anchor.
            if (doWounds && bittenThing is LivingEntity && mediumDetail)
                bitter.OnDestroyJoint = () =>
                {
                    if (bittenThing == null || bitter == null)
                        return;

                    var wound = Monosingleton<GFX>.Instance.Spawn("BloodOP", bittenThing.transform.position + r.connectedAnchor, Quaternion.identity);
                    wound.transform.parent = bittenThing.transform;
                    if (r.niceHit)
                        wound.transform.localPosition = r.connectedAnchor;
                    else
                        wound.transform.localPosition = r.connectedAnchor * .5f;
                    wound.transform.localScale = Vector3.one * (1 + bitter.Scale / bittenThing.Scale * .5f);
                    wound.transform.rotation = Quaternion.LookRotation((bitter.transform.position + r.anchor) - (bittenThing.transform.position + r.connectedAnchor));
                };

            // The hinge swings around the biter's local up axis. A spring pulls it back toward 0°,
            // and limits keep it within ±15°.
            _joint = bitter.gameObject.AddComponent<HingeJoint>();
            _joint.autoConfigureConnectedAnchor = false;
            _joint.anchor = r.anchor;
            _joint.connectedAnchor = r.connectedAnchor;
            _joint.axis = new Vector3(0, 1f, 0);
            ((HingeJoint)_joint).spring = new JointSpring { damper = 0.1f, spring = 5f, targetPosition = 0 };
            ((HingeJoint)_joint).useSpring = true;
            (_joint as HingeJoint).useLimits = true;
            var limits = (_joint as HingeJoint).limits;
            limits.min = -15f;
            limits.max = 15f;
            (_joint as HingeJoint).limits = limits;
            // The break force uses the holding time as it stands here. The 60-second override
            // further down changes only the timer, not this force.
            _joint.breakForce = 125 * bitter.Scale * holdingTime;
            _joint.connectedBody = r.rigidbody;
            // Collisions between the biter and every collider of the target are switched off, so
            // the joint does not fight contact forces. This is skipped when either object is
            // inactive.
            if (bitter.gameObject.activeInHierarchy && bittenThing.gameObject.activeInHierarchy)
            {
                foreach (var collider in bittenThing.GetComponentsInChildren<Collider>())
                    Physics.IgnoreCollision(bitter.GetComponent<Collider>(), collider);
                Physics.IgnoreCollision(bitter.GetComponent<Collider>(), bittenThing.GetComponent<Collider>());
            }

            // Added with +=, so each bite adds its own handler. When the joint breaks, the handler
            // undoes the Bitten registrations, stops the timer and turns collisions back on.
            bitter.OnBreakForce += () =>
            {
                if (bitter != null)
                    Bitten.Remove(bittenThing);
                if (bittenThing != null)
                    bittenThing.Bitten.Remove(bitter);

                if (bitter.bittenCoroutine != null)
                    Map.Instance.StopCoroutine(bitter.bittenCoroutine);

                if (bitter.MediumDetail && Monosingleton<Audiomanager>.Instance.ContainsClip(sound))
                {
                    var effect1 = Monosingleton<Audiomanager>.Instance
                                .PlaySoundEffectMixer(sound, bittenThing.Position, 0.5f, false, "fish_attack", 0f);

                    effect1.maxDistance = 2 + bitter.Scale * 15;
                    effect1.Pitch = Mathf.Clamp((0.5f + bitter.AttackSpeed * 0.5f) / (bittenThing.Scale / bitter.Scale), 0.8f, 2f);
                    effect1.transform.parent = bitter.transform;
                    bitter.TargetRotation = bitter.transform.rotation;
                }
                if (bittenThing != null && bitter.gameObject.activeInHierarchy && bittenThing.gameObject.activeInHierarchy)
                {
                    foreach (var collider in bittenThing.GetComponentsInChildren<Collider>())
                        Physics.IgnoreCollision(bitter.GetComponent<Collider>(), collider, false);

                    if (bitter.gameObject.activeInHierarchy && bittenThing.gameObject.activeInHierarchy)
                        Physics.IgnoreCollision(bitter.GetComponent<Collider>(), bittenThing.GetComponent<Collider>(), false);
                }
            };

            var food = bittenThing as LivingEntity;
            if (food != null) food.CurrentSpeed *= .9f;

            // An externally controlled biter holding food or a dead target keeps it for 60 s
            // unless a positive fixedTime was given.
            if ((bittenThing is Assets.Code.Things.Food || bittenThing.Dead) && bitter.IsContolledExternaly)
            {
                if (fixedTime < 0)
                    holdingTime = 60;
            }

            // Stopping the previous timer first leaves at most one DestroyBite running for this
            // biter.
            if (bitter.bittenCoroutine != null)
                Map.Instance.StopCoroutine(bitter.bittenCoroutine);
            bitter.bittenCoroutine = bitter.DestroyBite(holdingTime);
            Map.Instance.StartCoroutine(bitter.bittenCoroutine);

            if (doWounds && Assets.Code.GameLogic.UI.Settings.Graphics.Quality > 1 && bittenThing is LivingEntity)
            {
                var thing = (bittenThing as LivingEntity);
                if (thing.HighDetail)
                    thing.WoundDecals.AddProjector((bittenThing.transform.position - _eater.transform.position).normalized,
                        _eater.transform.position, _eater.transform.lossyScale * _eater.Radius * Random.Range(.5f, .9f),
                       bitter.transform.up, -1);
            }

            bitter.OpenMouthAnim = 0;
        }

        /// <summary>
        /// Joint anchors in the biter's and the target's local space, plus the body the joint
        /// should connect to. niceHit is set when the ray struck the target itself.
        /// </summary>
        public struct HitResult
        {
            public bool niceHit;
            public Vector3 anchor;
            public Vector3 connectedAnchor;
            public Rigidbody rigidbody;
        }

        /// <summary>
        /// The biter's anchor is the eater's position in the biter's local frame, divided by the
        /// biter's scale. The target's anchor comes from a ray fired from 10 units behind the eater
        /// through the target's centre, up to 20 units long and limited to the given layer mask.
        /// The first hit on the target's rigidbody chain gives the contact point. If nothing
        /// qualifies, the anchor is estimated from the biter-to-eater midpoint. Either way the
        /// result is halved at the end.
        /// </summary>
        public static HitResult GetHitResult(LivingEntity bitter, IEatable bittenThing, Eater _eater)
        {
            var result = new HitResult();

            var p1 = bitter.transform.position;
            var p2 = bittenThing.GetRigidbody.transform.position;
            var p3 = _eater.transform.position;
            result.anchor = Quaternion.Inverse(bitter.transform.rotation) * (p3 - p1) / bitter.Scale;

            result.rigidbody = bittenThing.GetRigidbody;

            var ray = p2 - p3;
            var back = (ray).normalized;
            var hits = Physics.RaycastAll(p3 - back * 10, ray, 20, 1024);

            foreach (var h in hits)
            {
                if (IsNiceHit(bittenThing, h))
                {
                    result.niceHit = true;

                    // A nice hit may land on a child body, so the joint connects to the collider's
                    // rigidbody rather than the target's root body.
                    result.rigidbody = h.collider.attachedRigidbody;
                    result.connectedAnchor = .7f * (Quaternion.Inverse(h.collider.transform.rotation)
                                                    * ((h.point - h.collider.transform.position) * .9f)) / bittenThing.GetScale;
                    break;
                }
            }
            if (!result.niceHit)
            {
                // Fallback: the offset from the target's centre to the biter-to-eater midpoint is
                // normalised and its x is pushed 0.3 further from zero (an x of exactly 0 goes
                // negative). It is then renormalised and scaled by 0.7 times the original length.
                // Example: direction (0.6, 0.8, 0) with length 2 becomes (0.9, 0.8, 0),
                // renormalised to about (0.747, 0.664, 0), giving about (1.046, 0.930, 0). The
                // final halving makes that (0.523, 0.465, 0).
                var p4 = (p3 + p1) / 2;
                result.connectedAnchor = (Quaternion.Inverse(bittenThing.GetRigidbody.transform.rotation) * ((p4 - p2) * 1)) / bittenThing.GetScale;
                var m = result.connectedAnchor.magnitude;
                result.connectedAnchor = result.connectedAnchor.normalized;
                result.connectedAnchor = .7f
                     * new Vector3(result.connectedAnchor.x > 0
                        ? result.connectedAnchor.x + .3f
                        : result.connectedAnchor.x - .3f,
                    result.connectedAnchor.y, result.connectedAnchor.z).normalized
                     * m;

            }
            result.connectedAnchor = result.connectedAnchor * .5f;
            return result;
        }

        /// <summary>
        /// Checks, for up to six steps, whether the hit body or a parent found with
        /// GetComponentInParent is the target's rigidbody. The check stops early once no body is
        /// found, and falls back to a direct comparison of the hit's attached rigidbody.
        /// </summary>
        static bool IsNiceHit(IEatable bittenThing, RaycastHit hit)
        {
            var hitRigidbody = hit.collider.attachedRigidbody.GetComponentInParent<Rigidbody>();

            for (int i = 0; i < 6; i++)
                if (hitRigidbody != null)
                {
                    if (hitRigidbody == bittenThing.GetRigidbody)
                        return true;
                    hitRigidbody = hitRigidbody.GetComponentInParent<Rigidbody>();
                }
                else break;

            return hit.collider.attachedRigidbody == bittenThing.GetRigidbody;
        }

        /// <summary>
        /// Small food is held by a new child object at the eater's mouth rather than by the biter's
        /// own body. AddComponent&lt;HingeJoint&gt; gives that object a Rigidbody, which is made
        /// kinematic so it follows the biter exactly. Its mass is set to a tenth of the biter's
        /// mass.
        /// </summary>
        private static void _createSimpleFoodJoint(LivingEntity bitter, SimpleFood simpleFood, Eater _eater, out Joint _joint, float fixedTime=.3f)
        {
            var r = GetHitResult(bitter, simpleFood, _eater);

            var ngo = new GameObject("Bite joint");
            ngo.transform.parent = bitter.transform;
            ngo.transform.position = bitter._eater.transform.position;
            ngo.transform.localScale = Vector3.one;
            ngo.transform.localRotation = Quaternion.identity;

            _joint = ngo.AddComponent<HingeJoint>();
            ngo.GetComponent<Rigidbody>().isKinematic = true;
            ngo.GetComponent<Rigidbody>().mass = bitter.rigidbody.mass / 10;
            _joint.autoConfigureConnectedAnchor = false;
            _joint.enablePreprocessing = false;
            _joint.anchor = Vector3.zero;
            _joint.connectedAnchor = r.connectedAnchor;
            _joint.axis = new Vector3(.1f, 1, .1f);
            ((HingeJoint)_joint).spring = new JointSpring
            {
                damper = 0.1f,
                spring = 5f,
                targetPosition = 0
            };
            ((HingeJoint)_joint).useSpring = true;
            (_joint as HingeJoint).useLimits = true;
            var limits = (_joint as HingeJoint).limits;
            limits.min = -15f;
            limits.max = 15f;
            (_joint as HingeJoint).limits = limits;


            // SimpleFood uses a fixed break force of 100, with no mouth, skin or size scaling and
            // no Bitten registration.
            _joint.breakForce = 100;
            _joint.connectedBody = r.rigidbody;
            if (bitter.gameObject.activeInHierarchy && simpleFood.gameObject.activeInHierarchy)
            {
                foreach (var collider in simpleFood.GetComponentsInChildren<Collider>())
                    Physics.IgnoreCollision(bitter.GetComponent<Collider>(), collider);
                Physics.IgnoreCollision(bitter.GetComponent<Collider>(), simpleFood.GetComponent<Collider>());

                // The release timer runs for fixedTime as passed in and, like the collision
                // changes, is only started when both objects are active.
                if (bitter.bittenCoroutine != null)
                    Map.Instance.StopCoroutine(bitter.bittenCoroutine);
                bitter.bittenCoroutine = bitter.DestroyBite(fixedTime);
                Map.Instance.StartCoroutine(bitter.bittenCoroutine);
            }

            bitter.OpenMouthAnim = 0;
        }
    }
}

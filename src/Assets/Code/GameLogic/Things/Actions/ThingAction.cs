/*
 * Base component for timed attack actions, whose Animation clip is driven by hand through Progress
 * instead of playing on its own. Assigning Thing binds the owner on first use, enables the action,
 * shows the owner's eater and frees any joint the owner holds. Subclasses advance Progress each
 * frame and call Continue to end charging, and reset hides everything again once Progress passes
 * 1.
 */
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Actions {
    [RequireComponent(typeof(Animation))]
    public class ThingAction : MonoBehaviour {
        public Type _Type;

        protected Animation anim;
        protected bool _continue;
        /// <summary>
        /// Seconds accumulated in LateUpdate since the last reset; subclasses compare it against
        /// thresholds derived from _minimalLenght.
        /// </summary>
        protected float _lenght;

        LivingEntity _thing;
        public float _minimalLenght = 0.75f;

        virtual protected void Start() {
            anim = GetComponent<Animation>();
            // A clip speed of 0 keeps the animation still, so only Progress moves it.
            anim[anim.clip.name].speed = 0;
        }

        virtual protected void FixedUpdate() {
        }

        virtual protected void LateUpdate() {
            _lenght += Time.deltaTime;
        }

        virtual public float Progress {
            get {
                return anim[anim.clip.name].time;
            }
            // Sampling applies the pose at once. Any value above 1 ends the action, so 1.02
            // triggers reset while exactly 1 does not.
            set {
                anim[anim.clip.name].time = value;
                anim.Sample();
                if (value > 1) {
                    reset();
                }
            }
        }

        virtual public void reset() {
            _lenght = 0;
            // Setting Progress to 0 rewinds the clip without re-entering reset, because 0 is not
            // above 1.
            Progress = 0;
            _continue = false;
            enabled = false;
            this.gameObject.SetActive(false);
            this.Thing._eater.gameObject.SetActive(false);
        }

        public LivingEntity Thing {
            get {
                return _thing;
            }
            // Only the first assignment stores the owner and runs Setup; later assignments ignore
            // the value and just re-arm the action for the same owner.
            set {
                if (_thing == null) {
                    _thing = value;
                    Setup();
                }
                enabled = true;
                
                this.Thing._eater.gameObject.SetActive(true);
                if (Thing is Turtle) {
                    transform.localRotation = Quaternion.identity;
                }
                // A joint the owner still holds is released: mutual Bitten entries are removed,
                // collision between the two bodies is re-enabled when both are active, and the
                // bite coroutine is stopped.
                if (this.Thing._joint != null) {
                    if (this.Thing._joint.connectedBody != null) {
                        var thing = this.Thing._joint.connectedBody.GetComponent<ActiveThing>();
                        if (thing == null) {
                            thing = this.Thing._joint.connectedBody.GetComponentInParent<ActiveThing>();
                        }
                        this.Thing.Bitten.Remove(thing);
                        thing.Bitten.Remove(this.Thing);
                        if (this.Thing.gameObject.activeInHierarchy && thing.gameObject.activeInHierarchy) {
                            Physics.IgnoreCollision(this.Thing.GetComponent<Collider>(), thing.GetComponent<Collider>(), false);
                        }
                    }
                    if (this.Thing.bittenCoroutine != null) {
                        StopCoroutine(this.Thing.bittenCoroutine);
                    }
                    this.Thing.DestroyJoint();
                }
            }
        }

        virtual protected void Setup() {
            // The action is parented under the eater, so a missing eater throws.
            if (this.Thing._eater == null) {
                throw new System.Exception("Null Eater " + this.Thing);
            }
            transform.parent = this.Thing._eater.transform;
        }

        virtual protected void OnDisable() {

        }

        virtual public void Continue() {
            _continue = true;
        }

        public bool IsCharging() {
            return !_continue;
        }

        public enum Type {
             Bite,
              FlatMouth,
              Beak,
              Eat,
              Claw,
              Punch,
              Drink,
              Swing,
              Harpoon,
              TentacleGrab,
              Devour,
              Damage
        }
    }
}

/*
 * Drives a hand that rises from the ground, turns toward a living entity in its trigger, and plays
 * a catch that pushes entities along its facing. The CommingUp property plays the Open animation
 * forward or backward, shows or hides the mesh, and sets delay. Update counts delay down before it
 * will switch state or try another catch. The trigger callbacks maintain _thingsIn and target,
 * which FixedUpdate and Update read.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Code.GameLogic;
using Assets.Code.Generic;

namespace Assets.Code.GameLogic.Maps
{
    public class ZombieHand : Thing
    {
        public Rigidbody holdRigidbody;
        public SkinnedMeshRenderer renderer;
        Animation anim;

        /// <summary>
        /// Seconds left before Update may change the rising state or start a catch; any negative
        /// value means it is free to act.
        /// </summary>
        float delay;

        Coroutine coroutine;

        LivingEntity target;

        Vector3 BaseEulers;
        LivingEntity _catch;

        bool _commingUp = true;
        bool CommingUp
        {
            get
            {
                return _commingUp;
            }
            set
            {
                // Only a real change replays Open. Rising runs it from the start at speed 3, and
                // sinking runs it backward from the end at speed -2 and forgets everything in
                // range.
                if (_commingUp != value)
                {
                    if (value)
                    {
                        anim["Open"].time = 0;
                        anim["Open"].speed = 3;
                    }
                    else
                    {
                        anim["Open"].time = anim["Open"].length;
                        anim["Open"].speed = -2;
                        _thingsIn.Clear();
                    }

                    _commingUp = value;
                    if (_commingUp)
                    {
                        renderer.enabled = true;
                        // Cancels a pending hide, so a hand that rises again before the hide fires
                        // stays visible.
                        Monosingleton<RunOnUnity>.Instance.StopCoroutine(coroutine);
                    }
                    else
                    {
                        coroutine = RunOnUnity.RunDelayed(anim["Open"].length + 1, () =>
                        {
                            renderer.enabled = false;
                        });
                    }

                    anim.CrossFade("Open", 1);
                    // With an Open length of 1.5, this gives 0.5 seconds when rising but -0.75
                    // when sinking, so the next Update already sees delay below zero.
                    delay = anim["Open"].length / anim["Open"].speed;
                }
            }
        }


        void Start()
        {
            anim = GetComponent<Animation>();
            BaseEulers = transform.eulerAngles;
            anim["Catch"].speed = 2;
        }

        void Update()
        {
            delay -= Time.deltaTime;
            if (delay < 0)
            {
                // Each frame past the delay, a hand without a target has a 1 in 100 chance to
                // sink, and any target brings it up.
                if (Random.Range(0f, 100f) > 99 && target == null)
                {
                    CommingUp = false;
                }
                if (target != null)
                {
                    CommingUp = true;
                }
            }
            if (CommingUp)
            {
                if (Random.Range(0f, 100f) > 97)
                {
                    anim.CrossFade("Idle0", 1 + Random.Range(0f, 2f));
                    anim.Blend("Idle" + Random.Range(0, 4), Random.Range(0f, 2f), 1);
                }
            }

            if (target != null)
            {
                if (_commingUp)
                {
                    var e = Quaternion.LookRotation(target.transform.position - transform.position, Vector3.up).eulerAngles;
                    // Pitch and roll move only 5% of the way from the base pose toward the target,
                    // so the hand mostly turns about its vertical axis.
                    e.x = Mathf.Lerp(BaseEulers.x, e.x, 0.05f);
                    e.z = Mathf.Lerp(BaseEulers.z, e.z, 0.05f);
                    var q = Quaternion.Euler(e);

                    transform.localRotation = Quaternion.Lerp(transform.localRotation, q, Time.deltaTime * 2);
                    // The rotation both eases in and is capped at 180 degrees per second.
                    transform.localRotation = Quaternion.RotateTowards(transform.localRotation, q, Time.deltaTime * 180);

                    if (delay < 0)
                    {
                        if (Quaternion.Angle(Quaternion.Euler(e), transform.localRotation) < 15)
                        {
                            // Once the hand is within 15 degrees, each frame has a 9% chance to
                            // catch, and delay 3 then holds its state for three seconds.
                            if (Random.Range(0f, 100f) > 91 && !anim.IsPlaying("Catch"))
                            {
                                anim.Play("Catch");
                                delay = 3;
                            }
                        }
                    }
                }
            }
        }

        void FixedUpdate()
        {
            var forward = transform.forward;
            if (anim.IsPlaying("Catch"))
            {
                for (int i = 0; i < _thingsIn.Count; i++)
                {
                    if (_thingsIn[i])
                    {
                        // The push falls off with distance: an entity 4 units away gains 2 / 4 =
                        // 0.5 along the hand's forward each physics step.
                        _thingsIn[i].rigidbody.velocity += 2 * forward / Vector3.Distance(_thingsIn[i].Position, transform.position);
                    }
                }
            }
        }

        public List<LivingEntity> _thingsIn;
        void OnTriggerEnter(Collider other)
        {
            if (other.attachedRigidbody != null)
            {
                var le = other.attachedRigidbody.GetComponent<LivingEntity>();
                if (le != null)
                {
                    // The first entity to enter becomes the target, but a Zombie that enters
                    // always takes the target over.
                    if (target == null)
                    {
                        target = le;
                    }
                    if (le is Zombie)
                    {
                        target = le;
                    }

                    _thingsIn.Add(le);
                    _thingsIn.RemoveAll((entity) =>
                    {
                        return entity == null;
                    });
                }
            }
        }

        void OnTriggerExit(Collider other)
        {
            if (other.attachedRigidbody != null)
            {
                var le = other.attachedRigidbody.GetComponent<LivingEntity>();
                if (le != null)
                {

                    if (target == le)
                    {
                        target = null;
                    }
                    _thingsIn.Remove(le);
                }
            }
        }

        void OnDisable()
        {
            _thingsIn.Clear();
        }

    }
}

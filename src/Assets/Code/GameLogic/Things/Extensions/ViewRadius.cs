/*
 * Keeps a per-entity list of things inside the owner's group range and tells the owner when each
 * one arrives or leaves. Awake binds to the parent LivingEntity and registers as its View, and
 * Start decides whether invisible things count. About seven times a second Update drops a stale or
 * out-of-range entry (calling Miss), then scans the branch's visible objects and calls Confront
 * for each new arrival, and finally sorts the list nearest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.GameLogic.Things.SpecialFishes;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Code.GameLogic.Things.Extensions
{
    public class ViewRadius : MonoBehaviour
    {

        public bool Active { get; set; }

        float _updateTime;

        /// <summary>
        /// Scans per second; 1/7 gives about 0.143 s between scans.
        /// </summary>
        private const float UpdatePerSec = 7;

        public LivingEntity Main;

        void Awake()
        {
            Main = GetComponentInParent<LivingEntity>();
            Main.View = this;
            thingsIn = new List<ActiveThing>();
        }

        void Start()
        {
            if (Main is Carp)
            {
                CanSeeInvisible = true;
            }

            if (Main.Passive is BottomFeederSensitivity || Main is HammerheadShark)
            {
                CanSeeInvisible = true;
            }
        }

        public List<ActiveThing> thingsIn;
        private bool CanSeeInvisible;

        void Update()
        {
            // Clamping each frame's share to 0.05 s makes a long stall count as one short step, so
            // a scan needs at least three frames (3 × 0.05 = 0.15 > 0.143).
            _updateTime += Mathf.Clamp(Time.deltaTime,0,0.05f);

            if (_updateTime > 1 / UpdatePerSec)
            {
                _updateTime = 0;

                if (Main.Branch != null)
                {

                    // At most one entry is removed per tick; the break also stops the index from
                    // skipping the element that shifts into the removed slot.
                    for (int i = 0; i < thingsIn.Count; i++)
                    {
                        var activeThing = thingsIn[i];
                        if (activeThing != null)
                        {

                            // && binds tighter than ||, so an entry leaves if it is invisible to
                            // this viewer or farther than GroupRange.
                            if (activeThing.Invisible && !CanSeeInvisible ||
                                Vector3.Distance(activeThing.Position, Main.Position) > Main.GroupRange)
                            {
                                Main.Miss(activeThing);
                                thingsIn.Remove(activeThing);

                                break;
                            }
                        }
                        else
                        {
                            thingsIn.RemoveAt(i);
                            break;
                        }
                    }

                    var objectsTemp = Main.Branch.ObjectsVisible;
                    for (int i = 0; i < objectsTemp.Count; i++)
                    {
                        var activeThing = objectsTemp[i];

                        if (activeThing != null && activeThing != Main)
                        {
                            if (!activeThing.Invisible || CanSeeInvisible)
                            {
                                // Entry needs a strict < and exit a strict >, so a thing exactly
                                // at GroupRange is neither added nor dropped; Contains keeps
                                // Confront to once per arrival.
                                if (Vector3.Distance(activeThing.Position, Main.Position) < Main.GroupRange &&
                                    !thingsIn.Contains(activeThing))
                                {
                                    thingsIn.Add(activeThing);

                                    Main.Confront(activeThing);
                                }
                            }
                        }
                    }

                    var viewPos = transform.position;
                    // Squared distance orders the same as true distance without square roots,
                    // giving nearest first.
                    thingsIn.Sort((thing, activeThing) => Vector3.SqrMagnitude(thing.Position - viewPos)
                        .CompareTo(Vector3.SqrMagnitude(activeThing.Position - viewPos)));
                }
            }
        }

        void OnDrawGizmos()
        {
            if (Main != null)
            {
                Gizmos.DrawWireSphere(transform.position + transform.forward, Main.GroupRange);
            }
        }
    }
}

/*
 * Keeps a set of eatable things touching this trigger and steers an AI-controlled LivingEntity
 * toward the nearest one. Trigger enter and exit add and remove entries that pass FilterPossible.
 * When main starts casting this component's action type, the OnCast handler picks the entry
 * nearest the eater and prunes destroyed ones. Update then starts hunting that target, turns
 * toward it while the action charges, and keeps casting until the target is inside the eater.
 * Start must run first, since it registers this component on main and subscribes the handler.
 */
using Assets.Code;
using Assets.Code.GameLogic.Things;
using Assets.Code.GameLogic.Things.Actions;
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.GameLogic.Things.SpecialFishes;

public class AutoTarget : MonoBehaviour
{
    public LivingEntity main;
    public ThingAction.Type type;

    public HashSet<IEatable> Eatables
    {
        get { return _eatables; }
    }

    private HashSet<IEatable> _eatables = new HashSet<IEatable>();
    private IEatable closest;
    /// <summary>
    /// Set only when main is a Baby, to the adult's type. Otherwise it stays null, which no
    /// GetType() result equals.
    /// </summary>
    private Type _typeToIgnore;

    void Start()
    {
        gameObject.layer = 13;
        main.AutoTarget = this;

        if (main is Assets.Code.GameLogic.Things.SpecialFishes.Baby)
        {
            _typeToIgnore = (main as Baby).AdultFish.GetType();
        }

        // Handles only the start of a cast (b true) of the configured type.
        main.OnCast += delegate(ThingAction.Type castType, bool b)
        {
            if (b && castType == type)
            {
                // closest is not cleared before the scan, so if every entry is skipped it keeps
                // its previous value.
                float closestDistance = 99999f;
                Vector3 pos = main._eater.transform.position;
                bool somethingWrongWithLIst = false;
                foreach (var e in _eatables)
                {
                    // Equals(null) also catches destroyed Unity objects, whose overridden equality
                    // reports null though the reference is not null.
                    if (e == null || e.Equals(null))
                    {
                        somethingWrongWithLIst = true;
                        continue;
                    }
                    if (e.GetRigidbody == null)
                    {
                        somethingWrongWithLIst = true;
                        continue;
                    }
                    var d = Vector3.Distance(pos, e.GetRigidbody.position);
                    if (d < closestDistance)
                    {
                        closestDistance = d;
                        closest = e;
                    }
                }
                if (somethingWrongWithLIst)
                {
                    // Removes a literal null if present; only when there is none does it drop
                    // entries whose rigidbody is gone.
                    if (!_eatables.Remove(null))
                    {
                        _eatables.RemoveWhere(eatable => eatable.GetRigidbody == null);        
                    }
                    
                }
            }
        };
    }

    void Update()
    {
        // Acts only while seeking food, and returns below for player-controlled entities or when
        // no live target exists.
        if (main.state != LivingEntity.State.SeekingFood) return;

        
        if (closest != null && closest.Equals(null))
        {
            closest = null;
        }
        if (main == null || closest == null || closest.Equals(null) || closest.GetRigidbody == null || main.IsMyPlayer ) return;

       
        // Starts hunting closest only when nothing is already targeted.
        if (main.TargetToEat == null)
        {
            if (closest != null)
            {
                main.StartHunting(closest);
            }
        }

        // While the matching action charges and the target is not yet inside the eater, the entity
        // swims and turns toward it at a lerp rate of 10 per second.
        if (main.Action != null && main.Action.enabled && main.Action.IsCharging() && main.Action._Type == type && !main._eater.thingsIn.Contains(closest))
        {
            main.IsSwimming = true;
            main.TargetRotation = Quaternion.Lerp(main.TargetRotation, Quaternion.LookRotation(closest.GetRigidbody.position - main.transform.position, main.Upward), Time.deltaTime * 10);
        }

        // Casts again every frame until the target is inside the eater, unless something else
        // controls the entity.
        if (!main.IsContolledExternaly && !main._eater.thingsIn.Contains(closest))
            main.Cast(type, true);
    }

    void OnTriggerEnter(Collider other)
    {
        // The eatable may sit on the collider's object or on any parent.
        IEatable _eatable = other.GetComponentInParent<IEatable>();

        if (_eatable != null)
        {
            if (FilterPossible(_eatable))
            {
                _eatables.Add(_eatable);
                if (main.state == LivingEntity.State.SeekingFood)
                {
                    if (!main.IsContolledExternaly)
                    {
                        // A new eatable that passes the filter is hunted at once while seeking
                        // food.
                        main.StartHunting(_eatable);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The first matching rule decides. Ignored types, hidden swamp food, eggs, babies of main's
    /// own species and things of main's own type are rejected, and SimpleFood is always accepted.
    /// Otherwise biting actions need a LivingEntity that a Predator main can eat, and other actions
    /// need something main can swallow whole.
    /// </summary>
    private bool FilterPossible(IEatable _eatable)
    {
        if (_eatable.GetType() == _typeToIgnore)
        {
            return false;
        }
        else if (_eatable is SwampHiddenFood)
        {
            return false;
        }
        else if (_eatable is SimpleFood)
        {
            return true;
        }
        else if (_eatable is EggSphere)
        {
            return false;
        }
        else if ((_eatable as Assets.Code.GameLogic.Things.SpecialFishes.Baby) != null && (_eatable as Assets.Code.GameLogic.Things.SpecialFishes.Baby).AdultFish.GetType() == main.GetType())
        {
            return false;
        }
        else if (main.GetType() == _eatable.GetType())
        {
            return false;
        }


        if (type == ThingAction.Type.Bite || type == ThingAction.Type.Beak || type == ThingAction.Type.FlatMouth)
        {
            return _eatable is LivingEntity && main is Predator && (main as Predator).CanEatThisTing(_eatable as ActiveThing);
        }
        return _eatable is ActiveThing && main.CanBeSwallowedWhole(_eatable as ActiveThing);
    }

    void OnTriggerExit(Collider other)
    {
        IEatable _eatable = other.GetComponentInParent<IEatable>();

        if (_eatable != null)
        {
            _eatables.Remove(_eatable);
            // Clears the current choice when it leaves, so Update stops hunting it.
            if (closest == _eatable)
            {
                closest = null;
            }
        }
    }
}

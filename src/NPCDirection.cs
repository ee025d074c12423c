/*
 * Steers matching fish inside this object's trigger toward its forward direction. Trigger enter
 * and exit add and remove entities whose type fits Type, and only Salmon is handled. Each frame,
 * Update turns every tracked entity a little toward the forward heading and sets it swimming.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Code;
using Assets.Code.GameLogic.Things.SpecialFishes;

public class NPCDirection : MonoBehaviour
{
    public NpcType Type;
    public enum NpcType
    {
        Salmon,
    }

    HashSet<LivingEntity> set = new HashSet<LivingEntity>();


    void OnDrawGizmos()
    {
        Gizmos.DrawLine(transform.position, transform.position + transform.forward * 5f);
    }

    void Update()
    {
        bool f = false;
        // Computed once per frame. Each entity's rotation moves a deltaTime fraction of the way
        // toward it, so turning is gradual and scales with frame time.
        Quaternion dir = Quaternion.LookRotation(transform.forward);
        foreach (var item in set)
        {
            // A destroyed entity ends the loop early, so entities after it are not steered this
            // frame. The nulls are removed after the loop because the set cannot be changed while
            // it is being enumerated.
            if(item == null)
            { 
                f = true;
                break;
            }
            item.IsSwimming = true;
            item.TargetRotation = Quaternion.Lerp(item.TargetRotation, dir, Time.deltaTime);
        }

        if(f) set.RemoveWhere(e => e == null);
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.attachedRigidbody)
        {
            LivingEntity ent = other.attachedRigidbody.GetComponent<LivingEntity>();
            if (ent)
            {
                bool add = false;
                switch (Type)
                {
                    case NpcType.Salmon:
                        add = ent is Salmon;
                        break;
                    default:
                        break;
                }


                
                if (add) set.Add(ent);
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.attachedRigidbody)
        {
            LivingEntity ent = other.attachedRigidbody.GetComponent<LivingEntity>();
            if (ent)
            {
                bool add = false;
                switch (Type)
                {
                    case NpcType.Salmon:
                        add = ent is Salmon;
                        break;
                    default:
                        break;
                }

                // Uses the same type check as OnTriggerEnter, so only entities that could have
                // been added are removed.
                if (add) set.Remove(ent);
            }
        }
    }
}

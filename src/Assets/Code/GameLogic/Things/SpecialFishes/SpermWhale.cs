/*
 * A boss predator built on the base predator. While swimming it sways its heading, and on the
 * authoritative side it keeps restarting its swim. It sometimes turns away from a surface hit by a
 * short raycast, hunts only large living things, and plays random sounds that follow it and grow
 * louder with anger.
 */
using Assets.Code.GameLogic.Audio;
using Assets.Code.GameLogic.Things.Actions;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Generic;
using Assets.Code.Libaries;
using Assets.Code.Things;
using RootMotion.FinalIK;
using UnityEngine;
namespace  Assets.Code.GameLogic.Things.SpecialFishes
{
public class SpermWhale : Predator  //класс кашалот
{//клас вел рибу

    //боссфish


    protected override void Update ()
    {  
        base.Update();
        if (IsSwimming)
        {
            // Cos(Time.time*5) sways the yaw with a period of about 1.26 s, up to ±200 degrees for
            // the AI and ±50 when steered externally. Lerping by Time.deltaTime applies only a
            // small share of that each frame.
            Vector3 euler = TargetRotation.eulerAngles;
            if (!IsContolledExternaly)
            {
                euler.y += Mathf.Cos(Time.time*5f)*200f;
            }
            else
            {
                euler.y += Mathf.Cos(Time.time*5f)*50f;
            }
            TargetRotation = Quaternion.Lerp(TargetRotation, Quaternion.Euler(euler), Time.deltaTime);


        }
     }

    protected override void FixedUpdate ()
    {

        base.FixedUpdate();


        // In a networked session only the instance with authority goes past this point; offline
        // the check is skipped.
        if ((CustomNetworkManager.IsClient || CustomNetworkManager.IsServer))
        {
            if (!this.hasAuthority)
            {
                return;
            }
        }
        // This method only ever sets IsSwimming to true, and never for the player's own whale.
        if (Chance(20f) && !IsMyPlayer)
        {
            IsSwimming = true;
        }
    }

    protected override void DodgeObtacle()
    {
        if (Random.Range(0f, 100f) < 70f)
        {
            RaycastHit hit;
            // Ray length grows with size and speed: Scale 2 and Magnitude 3 give 2.5*2+1+3 = 9
            // units. Mask 256 limits which layers can be hit.
            if ( Physics.Raycast( new Ray(Position, Forward + new Vector3(Random.Range(-1, 1), Random.Range(-1, 1), Random.Range(-1, 1))),
                out hit, 2.5f*Scale + 1f + Magnitude, 256 ) )
            {
                Vector3 normal = hit.normal;
                // Each call turns at most 10 degrees toward facing the hit normal, away from the
                // surface, once with each up vector.
                TargetRotation = Quaternion.RotateTowards( TargetRotation, Quaternion.LookRotation( normal, Vector3.up ),
                    10f );
                TargetRotation = Quaternion.RotateTowards( TargetRotation, Quaternion.LookRotation( normal, Vector3.down ),
                    10f );
            } 
        }
    }


    protected override void FindTargetToEat ()
    {
        if (View != null)
    {
        for (int i = 0; i < View.thingsIn.Count; i++)
        {
            ActiveThing thing = View.thingsIn[i];
            // There is no break, so the last large living thing in the list wins; if none matches,
            // TargetToEat keeps its old value.
            if (thing.Scale > 1.7f && thing is LivingEntity)
            {
                TargetToEat = thing;
            } 
        }
    }

    }

    public override void Confront(ActiveThing other)
    {
        if (other is Orca || other.Scale > 1.7f)
        {
            StartHunting(other);
        }  
    }

    public override bool IsBoss
    {
        get { return true; }
    }

    protected override void DoRandomSound()
    {
        if (IsMyPlayer)
        {
            return;
        }
        if (RandomSound.Count > 0)
        {
            var key = RandomSound[Random.Range(0,RandomSound.Count)].name;
            var effect = Monosingleton<Audiomanager>.Instance.PlaySoundEffect(key, Position, Random.Range(0.5f, 1f));
            effect.Pitch = Random.Range(0.75f, 1f);
            // Hearing range grows with size, e.g. Scale 2 gives 25 units. Parenting at zero offset
            // keeps the sound on the whale.
            effect.maxDistance = 5f + 10f*Scale;
            effect.volume = Random.Range(0.5f, 1f) + 0.5f*Anger;
            effect.transform.parent = transform;
            effect.transform.localPosition = Vector3.zero;
        }
    }
}
}

/*
 * Ink active: restarts a 20-second cooldown, spawns an ink effect parented to the entity at unit
 * local scale, and makes the entity invisible for 5 seconds through a delayed callback that skips
 * destroyed entities.
 */
using Assets.Code;
using Assets.Code.GameLogic.Things.Abilities;
using UnityEngine;

public class InkB : Active
{
    public override float Cooldown { get { return 20; } }

    public override void Activate(LivingEntity e)
    {
        base.Activate(e);
        GameObject ink = GFX.Instance.Spawn("Inkoust", e.transform.position, e.transform.rotation);
        ink.transform.parent = e.transform;
        ink.transform.localScale = Vector3.one;
        e.Invisible = true;
        RunOnUnity.RunDelayed(5, () =>
        {
            if (e != null)
            {

                e.Invisible = false;
            }
        });
    }
}

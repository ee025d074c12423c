/*
 * A trigger volume that either kills entering objects or teleports them. Objects without an
 * attached rigidbody, and the local player's own entity, are ignored. With no Teleport target, a
 * living thing takes lethal damage and the object is destroyed after 5 s. Otherwise the object is
 * moved to Teleport and its joints are released. It is reparented under the map tree at that spot
 * after a delay.
 */
using Assets.Code;
using Assets.Code.Maps;
using UnityEngine;
using System.Collections;

public class Killzone : MonoBehaviour
{
	public Transform Teleport;

	void OnTriggerEnter(Collider other)
	{
		if (other.attachedRigidbody == null)
		{
			return;
		}

		var thing = other.attachedRigidbody.GetComponent<ActiveThing>();

		if (thing != null)
		{
			var creature = thing as LivingEntity;

			if (creature != null && creature.IsMyPlayer)
			{
				return;
			}

			if (Teleport == null)
			{
				if (creature != null)
				{
					// Deals 1.1× current health, e.g. 55 against 50, so the hit always exceeds
					// what is left.
					creature.TakeDamage(creature.Health*1.1f, creature, LivingEntity.DamageType.Normal);
				}

				thing.DestroySelf(5);
			}
			else
			{
                thing.transform.position = this.Teleport.position;
				var tree = Map.Instance.Root.GetTreeFor(new Vector2(Teleport.position.x, Teleport.position.z));

			    var living = thing as LivingEntity;

			    if (living != null)
			    {
                    // Breaks this creature's joint and the joints of every living thing it has
                    // bitten, so nothing drags it back.
                    living.DestroyJoint();

			        if (living.Bitten.Count > 0)
			        {
			            foreach (var thing1 in living.Bitten)
			            {
                            var bitten = thing1 as LivingEntity;

                            if (bitten != null)
                            {
                                bitten.DestroyJoint();
                            }
			            }
			        }
			    }

				// Running the coroutine on the thing itself stops it if that object is destroyed.
				thing.StartCoroutine(PlaceIntoRoot(thing, tree.transform));

				thing.transform.parent = null;

				if (PlayerController.Instance != null && PlayerController.Instance.CurrentLivingEntity != null && PlayerController.Instance.CurrentLivingEntity == creature)
				{
					PlayerController.Instance.Camera.transform.position = Teleport.position;
				}
			}
		}
	}

	IEnumerator PlaceIntoRoot(ActiveThing at, Transform t)
	{
		yield return new WaitForSeconds(10);

		// The Unity null checks skip reparenting if the thing or the tree was destroyed during the
		// wait.
		if (at != null && t != null)
		{
			at.transform.parent = t;
		}
	}
}

/*
 * A Bumph hidden in swamp ground. When broken, it scatters SimpleFood pieces, registers new copies
 * with FloatingFoodManager, spawns them across the network on the server, plays a sand burst and
 * then defers to Food.BreakIntoMeat. It uses the same piece loop as SeaUrchin but plays no sound
 * and has no camera-distance check.
 */
using Assets.Code.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Assets.Code.Maps;
using Assets.Code.GameLogic.Maps;

namespace Assets.Code.GameLogic.Things.Foods
{
    public class SwampHiddenFood : Bumph
    {

        public override void BreakIntoMeat()
        {
            // The thresholds fall by 0.35 from 1.5, so two pieces always spawn and up to five may.
            float iteration = 1.5f;

            if (SplitsIntoSF.Count > 0)
            {
                Position = transform.position;
                while (Random.value < iteration)
                {
                    iteration -= 0.35f;
                    SimpleFood f = SplitsIntoSF[Random.Range(0, SplitsIntoSF.Count)];
                    Vector3 offset = (transform.forward + Random.onUnitSphere * 0.5f).normalized;
                    // The template name is captured before Instantiate renames the clone, so the
                    // manager key matches the template.
                    string name = f.name;

                    if (f.transform.parent == transform)
                    {
                        f.gameObject.SetActive(true);
                    }
                    else
                    {
                        f = Instantiate(f.gameObject, Position + offset * 0.3f, transform.rotation).GetComponent<SimpleFood>();
                        if (FloatingFoodManager.ActiveInstances.ContainsKey(name))
                        {
                            FloatingFoodManager.ActiveInstances[name].Add(f.GetComponent<Rigidbody>());
                        }

                    }

                    // Moving pieces to this object's parent keeps them alive after this object is
                    // removed.
                    f.gameObject.transform.parent = transform.parent;

                    if (CustomNetworkManager.IsServer)
                    {
                        // Each piece, whether a reused child or a new copy, is spawned across the
                        // network with authority given to the server's local client connection.
                        NetworkServer.SpawnWithClientAuthority(f.gameObject, CustomNetworkManager.ServerToLocalClientConnection);
                    }

                    if (LastDamage != null)
                    {
                        f.GetComponent<Rigidbody>().AddForce(offset, ForceMode.VelocityChange);
                    }
                }
            }
            GFX.Instance.Spawn("SandExplosion", transform.position, transform.rotation);
            base.BreakIntoMeat();
        }

        // UNet stuff below 
        void UNetVersion(){}
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool wroteSyncData = false;
            bool baseWroteSyncData = base.OnSerialize(writer, forceAll);
            return wroteSyncData || baseWroteSyncData;
        }
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
    }
}

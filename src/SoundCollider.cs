/*
 * Spawns a collision sound effect at the first contact point, but only when this object's
 * LivingEntity reports MediumDetail and the other object is on layer 8. The effect name is chosen
 * from the hit collider's shared physics material. For the terrain material, TerrainUtilities
 * looks up the terrain layer under the contact point, while the wood, coral, ground and sand
 * materials map straight to an effect. A spawned effect is parented to this object so that it
 * follows it.
 */
using Assets.Code.GameLogic;
using UnityEngine;

public class SoundCollider : MonoBehaviour
{
    private Assets.Code.LivingEntity e;

    // Use this for initialization
    private void Start()
    {
        // This lookup runs once; if no LivingEntity is present, the check at the top of
        // OnCollisionEnter ignores every collision.
        e = GetComponent<Assets.Code.LivingEntity>();
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (this.e == null)
            return;

        if (e.MediumDetail == true)
        {
            // Only the first contact point is used, both for the terrain layer lookup and as the
            // position of the effect.
            Vector3 pos = collision.contacts[0].point;

            if (collision.gameObject.layer == 8)
            {
                GameObject spawnsound = null;


                var mat = collision.collider.sharedMaterial;

                if (mat == GameConfig.Asset.TerrainMaterial)
                {
                    var p = collision.collider.GetComponent<TerrainUtilities>();

                    // Without TerrainUtilities, or with a layer that matches no case, spawnsound
                    // stays null and no effect is spawned.
                    if (p != null)
                    {
                        var t = p.GetTerrainLayer(pos);

                        switch (t)
                        {
                            case TerrainUtilities.LayerType.Ground:
                                spawnsound = GFX.Instance.Spawn("GroundCollision", pos, transform.rotation);
                                break;
                            case TerrainUtilities.LayerType.Sand:
                                spawnsound = GFX.Instance.Spawn("SandCollision", pos, transform.rotation);
                                break;
                            case TerrainUtilities.LayerType.Coral:
                                spawnsound = GFX.Instance.Spawn("CoralCollision", pos, transform.rotation);
                                break;
                            case TerrainUtilities.LayerType.Grass:
                                spawnsound = GFX.Instance.Spawn("GrassCollision", pos, transform.rotation);
                                break;
                        }
                    }
                } else if (mat == GameConfig.Asset.WoodColliderMaterial)
                {
                    spawnsound = GFX.Instance.Spawn("WoodCollision", pos, transform.rotation);
                } else if (mat == GameConfig.Asset.CoralColliderMaterial)
                {
                    spawnsound = GFX.Instance.Spawn("CoralCollision", pos, transform.rotation);   
                }  else if (mat == GameConfig.Asset.GroundColliderMaterial)
                {
                    spawnsound = GFX.Instance.Spawn("GroundCollision", pos, transform.rotation);   
                }else if (mat == GameConfig.Asset.SandColliderMaterial)
                {
                    spawnsound = GFX.Instance.Spawn("SandCollision", pos, transform.rotation);   
                }

                // This handles a null from Spawn and the case of a material that matches none of
                // the branches.
                if (spawnsound != null)
                {
                    spawnsound.transform.parent = transform;
                    // Resetting the local rotation and scale replaces the world rotation passed to
                    // Spawn, so the effect takes on this object's orientation and scale.
                    spawnsound.transform.localRotation = Quaternion.identity;
                    spawnsound.transform.localScale = Vector3.one;
                }
            }
        }
    }
}

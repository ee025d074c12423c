/*
 * Meat is a food that breaks apart into smaller foods. It first releases its SplitsIntoSF simple
 * foods and then its SplitsInto foods. Each piece is either an existing child of this object,
 * which is switched on, or a fresh copy laid out along the forward axis. Every piece is moved to
 * this object's parent, and on the server it is spawned for the local client connection. Meat
 * pieces carry over the fish identity. A sound and an explosion effect finish the break.
 */
using Assets.Code.GameLogic.Audio;
using Assets.Code.GameLogic.Maps;
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.Generic;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Code.Things.Foods
{
    public class Meat : Food
    {
        protected override void Start()
        {
            base.Start();
        }

        public Type OriginalFishType { get; set; }
        public int OriginalFishRandomId { get; set; }

        
        public override void BreakIntoMeat()
        {
            // If SplitsInto is empty, this block removes the meat itself. Otherwise removal waits
            // until the second block has run.
            if (SplitsIntoSF.Count > 0)
            {
                // Copies are placed at iteration times Scale along Forward, starting at -0.5 and
                // stepping by 0.2. With Scale 2, they land at -1.0, -0.6 and -0.2.
                float iteration = -0.5f;

                List<SimpleFood> foods = new List<SimpleFood>();

                foreach (SimpleFood food in SplitsIntoSF)
                {
                    SimpleFood f = food;

                    // Pieces that are already children are reused as they are and do not move the
                    // layout counter on.
                    if (f.transform.parent == transform)
                    {
                        f.gameObject.SetActive(true);
                        foods.Add(f);
                    }
                    else
                    {
                        f = Instantiate(food.gameObject, Position + Forward * Scale * iteration, transform.rotation).GetComponent<SimpleFood>();
                        iteration += 0.2f;
                        foods.Add(f);
                    }
                    // Moving pieces up to this object's parent keeps them in the scene once this
                    // meat is removed.
                    f.gameObject.transform.parent = transform.parent;
                    
                    if (CustomNetworkManager.IsServer)
                    {
                        NetworkServer.SpawnWithClientAuthority(f.gameObject, CustomNetworkManager.ServerToLocalClientConnection);
                    }
                }

                if (SplitsInto.Count == 0)
                {
                    Remove();
                }
            }



            if (SplitsInto.Count > 0)
            {
                float iteration = -0.5f;

                List<Food> foods = new List<Food>();

                foreach (Food food in SplitsInto)
                {
                    Food f = food;

                    if (f.transform.parent == transform)
                    {
                        f.gameObject.SetActive(true);
                        foods.Add(f);
                    }
                    else
                    {
                        f = Instantiate(food.gameObject, Position + Forward * Scale * iteration, transform.rotation).GetComponent<Food>();
                        iteration += 0.2f;
                        foods.Add(f);
                    }
                    f.gameObject.transform.parent = transform.parent;

                    // Meat pieces get the fish type and id, so later breaks still know which fish
                    // they came from.
                    if (f is Meat meat)
                    {
                        meat.OriginalFishRandomId = this.OriginalFishRandomId;
                        meat.OriginalFishType = this.OriginalFishType;
                    }

                    if (CustomNetworkManager.IsServer)
                    {
                        NetworkServer.SpawnWithClientAuthority(f.gameObject, CustomNetworkManager.ServerToLocalClientConnection);
                    }
                }

                // Only the SplitsInto pieces are passed on here; simple foods are left out.
                OnDestroyToFood(foods);
                Remove();
            }
            AudioSoundEffect sound = Audiomanager.Instance.PlaySoundEffect("Breaking_Meat", transform.position, 0.5f);
            // The hearing range grows with size: Scale 1 gives 3 + 7 = 10.
            sound.maxDistance = 3 + Scale * 7;
            var explosion = GFX.Instance.Spawn("MeatExplosion", transform.position, transform.rotation);
            // The explosion is drawn at three times the meat's scale.
            explosion.transform.localScale = Vector3.one * Scale * 3;
        }

        // UNet stuff below 
        void UNetVersion(){}
        /// <summary>
        /// Meat writes no sync data of its own, so the result comes only from whether the base
        /// class wrote anything.
        /// </summary>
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

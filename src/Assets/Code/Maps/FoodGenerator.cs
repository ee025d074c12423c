/*
 * Keeps the map stocked with food on the server only. A coroutine wakes every third frame end. For
 * each kind below its target, it casts one ray down from a random point in the box between
 * StartVector and EndVector onto layer 8 and spawns a random prefab of that kind at the hit. Each
 * item gets a random size between the prefab's MinSize and MaxSize and is sent to clients through
 * NpcGenerator.NetworkSpawn. At most one item of each kind is added per pass, and a ray that hits
 * nothing adds none.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Code.GameLogic;
using Assets.Code.GameLogic.Things;
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Things;
using Assets.Code.Things.Foods;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Code.Maps
{
    public class FoodGenerator : MonoBehaviour
    {
        public int ShrimpAmount = 10;
        public int BumphAmount = 30;
        public int CandyAmount = 30;
        private float Range;
        public float MaxBumphDepth = -1;
        public List<Bumph> BumphList;
        public List<Sugar> CandyList;
        public List<Shrimp> ShrimpList;
        public float MinBumphDepth;
        public Vector3 StartVector;
        public Vector3 EndVector;
        public TerrainUtilities TerrainUtilities;
        private bool _isSwampMap;

        private void Start()
        {
            // Clients disable the component before the coroutine starts, so only the server spawns
            // food.
            if (CustomNetworkManager.IsClient)
            {
                enabled = false;
                return;
            }
            Range = Map.Instance.Root._size.x;
            StartCoroutine(CheckAndSpawn());
            // The swamp map is told apart by scene name, ignoring case; on it Bumph spawns are
            // limited to sandy ground.
            if (SceneManager.GetActiveScene().name.Equals("beta map", StringComparison.InvariantCultureIgnoreCase))
            {
                _isSwampMap = true;
            }
        }

        IEnumerator CheckAndSpawn()
        {
            while (true)
            {

                // Three end-of-frame waits make one pass every third frame.
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                // Top-up starts below two thirds of the target: with BumphAmount 30 the limit is
                // 19.8, so spawning goes on while Bumph.Amount is 18 or less.
                if (Bumph.Amount + 1 < BumphAmount*0.66f)
                {
                    // The ray starts at the water level plus a random offset between MinBumphDepth
                    // and MaxBumphDepth and is cast down up to 500 units.
                    Ray r = new Ray(new Vector3(
                        UnityEngine.Random.Range(StartVector.x, EndVector.x),
                        ActiveThing.WaterLevel + UnityEngine.Random.Range(MinBumphDepth, MaxBumphDepth),
                        UnityEngine.Random.Range(StartVector.z, EndVector.z)), Vector3.down);
                    RaycastHit hit;
                    Physics.Raycast(r, out hit, 500, 1 << 8);

                    if (hit.collider != null)
                    {
                        if (_isSwampMap)
                        {
                            float sand = TerrainUtilities.GetSandAmount(hit.point);
                            // continue restarts the loop, so a rejected spot also skips the candy
                            // and shrimp checks for this pass.
                            if (sand < 0.1f)
                                continue;
                        }
                        Bumph t = BumphList[UnityEngine.Random.Range(0, BumphList.Count)];
                        Food food =
                           (Instantiate(t.gameObject, hit.point + hit.normal / 7, Quaternion.LookRotation(hit.normal)) as
                                GameObject).GetComponent<Food>();
                        float size = UnityEngine.Random.Range(food.MinSize, food.MaxSize);
                        food.Scale = size;
                        NpcGenerator.NetworkSpawn(food);
                    }
                }

                // Candy only spawns in Halloween mode and fills to the full CandyAmount, not two
                // thirds of it.
                if (Gameplay.Instance.GameMode == Gameplay.Mode.Halloween && Sugar.Amount < CandyAmount)
                {
                    RaycastHit hit;
                    // Random.Range with int arguments yields 0 to 9, so candy rays start up to 9
                    // units below the water level.
                    Physics.Raycast(new Vector3(
                        UnityEngine.Random.Range(StartVector.x, EndVector.x),
                        ActiveThing.WaterLevel -
                        UnityEngine.Random.Range(0, 10),
                        UnityEngine.Random.Range(StartVector.z, EndVector.z)), Vector3.down, out hit, 500, 1 << 8);

                    if (hit.collider != null)
                    {
                        Sugar t = CandyList[UnityEngine.Random.Range(0, CandyList.Count)];
                        Food f = (Instantiate(t.gameObject, hit.point + hit.normal / 7, Quaternion.LookRotation(hit.normal)) as
                            GameObject).GetComponent<Food>();
                        float size = UnityEngine.Random.Range(f.MinSize, f.MaxSize);
                        f.Scale = size;
                        NpcGenerator.NetworkSpawn(f);
                    }
                }

                if (Shrimp.Amount < ShrimpAmount*0.66f)
                {
                    RaycastHit hit;
                    // Shrimp rays start at height 0 rather than the water level, and shrimp sit a
                    // full normal off the ground with no rotation.
                    Physics.Raycast(new Vector3(
                        UnityEngine.Random.Range(StartVector.x, EndVector.x),
                        0,
                        UnityEngine.Random.Range(StartVector.z, EndVector.z)), Vector3.down, out hit, 500, 1 << 8);

                    if (hit.collider != null)
                    {
                        Food f = (Instantiate(ShrimpList[UnityEngine.Random.Range(0, ShrimpList.Count)].gameObject, hit.point + hit.normal,
                            Quaternion.identity) as GameObject).GetComponent<Food>();
                        f.Scale = UnityEngine.Random.Range(f.MinSize, f.MaxSize);
                        NpcGenerator.NetworkSpawn(f);
                    }
                }
            }
        }

        /// <summary>
        /// Places one instance of any prefab with an ActiveThing, cast from the water level, and
        /// returns null when the ray misses; the caller must network-spawn the result.
        /// </summary>
        public ActiveThing SpawnLikeFood(GameObject o)
        {
            RaycastHit hit;
            Physics.Raycast(new Vector3(
                UnityEngine.Random.Range(StartVector.x, EndVector.x),
                ActiveThing.WaterLevel,
                UnityEngine.Random.Range(StartVector.z, EndVector.z)), Vector3.down, out hit, 500, 1 << 8);

            if (hit.collider != null)
            {
                ActiveThing f = (Instantiate(o, hit.point + hit.normal / 7, Quaternion.LookRotation(hit.normal)) as
                    GameObject).GetComponent<ActiveThing>();
                float size = UnityEngine.Random.Range(f.MinSize, f.MaxSize);
                f.Scale = size;
                return f;
            }
            return null;
        }

        void OnDrawGizmos()
        {
            // Draws the spawn box in the scene view.
            Gizmos.DrawWireCube((StartVector + EndVector) / 2, EndVector - StartVector);
        }
    }
}

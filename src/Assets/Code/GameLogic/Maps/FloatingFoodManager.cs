/*
 * Keeps a pool of physics bodies drifting around the main camera while the camera is under the
 * water level. It adds at most one body per frame until the pool reaches its target size. Each
 * frame every live body may get a random push, optional turning and extra downward forces. One
 * randomly picked body that has strayed past MaxDespawnRange is moved to a fresh spot near the
 * camera, found by GetNicePosition. Each manager registers itself in a static table keyed by its
 * prefab's name.
 */
using System.Collections.Generic;
using Assets.Code.GameLogic.UI.Settings;
using UnityEngine;

namespace Assets.Code.GameLogic.Maps
{
    public class FloatingFoodManager : MonoBehaviour
    {
        /// <summary>
        /// Holds one manager per prefab name: the first to start claims the name, and later
        /// managers with the same prefab stay unregistered.
        /// </summary>
        public static Dictionary<string, FloatingFoodManager> ActiveInstances =
            new Dictionary<string, FloatingFoodManager>();

        public int AmountToSpawn = 100;
        public float AliveStrenght = 1f;
        public Rigidbody RigidbodyPrefab;
        public float MinSpawnRange = 10;
        public float MaxDespawnRange = 25;
        public float Gravity;
        public bool GravityAboveWater;
        /// <summary>
        /// Percent chance per frame, per body, of a random push: Random.Range(0, 100) yields 0 to
        /// 99, so 0 never pushes and 100 always does.
        /// </summary>
        [Range(0, 100)]
        public float Alive;
        /// <summary>
        /// Weight of the body's current forward axis added to the random push, so larger values
        /// keep bodies moving the way they already face.
        /// </summary>
        [Range(0, 10)]
        public float KeepRotation;
        public bool FollowRotation;

        public bool SpawnAtGround;
        private List<Rigidbody> _spawned = new List<Rigidbody>();

        private void Start()
        {
            // Raises the target before any spawning: Normal multiplies by 1.15 and Hard by 1.3,
            // truncated toward zero, so 100 becomes about 115 or 130.
            if (Gameplay.Diff == Gameplay.Difficult.Normal)
            {
                AmountToSpawn = (int) (AmountToSpawn*(1 + 15*0.01f));
            }
            if (Gameplay.Diff == Gameplay.Difficult.Hard)
            {
                AmountToSpawn = (int) (AmountToSpawn*(1 + 30*0.01f));
            }
            if (!ActiveInstances.ContainsKey(RigidbodyPrefab.name))
            {
                ActiveInstances.Add(RigidbodyPrefab.name, this);
            }
        }

        private void OnDestroy()
        {
            // Removes the entry only when it points at this manager, so destroying an unregistered
            // duplicate leaves the first manager's entry in place.
            if (ActiveInstances.ContainsKey(RigidbodyPrefab.name)
                && ActiveInstances[RigidbodyPrefab.name] == this)
            {
                ActiveInstances.Remove(RigidbodyPrefab.name);
            }
        }

        private void Update()
        {
            if (Camera.main == null)
            {
                return;
            }
            if (_spawned.Count < AmountToSpawn)
            {
                if (Camera.main.transform.position.y < ActiveThing.WaterLevel)
                {
                    SpawnNew();
                }
            }

            bool forceCheck = false;
            for (int i = 0; i < _spawned.Count; i++)
            {
                if (_spawned[i] != null)
                {
                    if (Random.Range(0, 100) < Alive)
                    {
                        Vector3 dir = new Vector3(Random.Range(-1f, 1f), Random.Range(-0.3f, 0.3f),
                            Random.Range(-1f, 1f)) +
                                      _spawned[i].transform.forward*KeepRotation;
                        _spawned[i].AddForce(dir*AliveStrenght*Time.timeScale);
                        if (FollowRotation)
                        {
                            _spawned[i].rotation = Quaternion.LookRotation(dir);
                        }
                    }

                    if (GravityAboveWater)
                    {
                        if (_spawned[i].position.y > ActiveThing.WaterLevel)
                        {
                            _spawned[i].AddForce(10*Vector3.down*Time.deltaTime, ForceMode.VelocityChange);
                        }
                    }

                    // Sleeping bodies are skipped, so bodies resting on the ground are not woken
                    // every frame.
                    if (!_spawned[i].IsSleeping() && Gravity > 0.1f)
                    {
                        _spawned[i].AddForce(Vector3.down*Gravity*Time.deltaTime, ForceMode.VelocityChange);
                    }
                }
                else
                    forceCheck = true;
            }
            // Nulls are removed after the loop rather than inside it, so the loop's indices stay
            // valid while it runs.
            if (forceCheck)
            {
                _spawned.RemoveAll(r => r == null);
            }
            // Only one random body is range-checked per frame; with an empty pool Random.Range(0,
            // 0) returns 0 and Check exits on its bound test.
            Check(Random.Range(0, _spawned.Count));
        }

        private void Check(int id)
        {
            if (id >= _spawned.Count)
            {
                return;
            }
            if (Camera.main == null)
            {
                return;
            }
            float distance = Vector3.Distance(Camera.main.transform.position, _spawned[id].position);
            if (distance > MaxDespawnRange)
            {
                _spawned[id].position = GetNicePosition();
            }
        }

        private void SpawnNew()
        {
            if (Camera.main == null)
            {
                return;
            }
            if (RigidbodyPrefab == null)
            {
                return;
            }
            Rigidbody instantiated = Instantiate(RigidbodyPrefab.gameObject).GetComponent<Rigidbody>();
            instantiated.gameObject.SetActive(true);
            instantiated.transform.parent = transform;
            Vector3 newPosition = GetNicePosition();
            instantiated.position = newPosition;
            instantiated.AddForce(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));
            instantiated.AddTorque(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));
            _spawned.Add(instantiated);
        }

        /// <summary>
        /// Adds an existing body to the pool; it counts toward AmountToSpawn, so each added body
        /// means one fewer spawned here.
        /// </summary>
        public void Add(Rigidbody r)
        {
            _spawned.Add(r);
        }

        private Vector3 GetNicePosition()
        {
            Vector3 pos = Vector3.zero;
            float distance = Vector3.Distance(Camera.main.transform.position, pos);
            // Up to five tries: each picks a random heading and a distance between the two ranges,
            // then fits the height, which can push the point out of range again; after five tries
            // the last point is returned even if out of range.
            for (int i = 0; i < 5; i++)
            {
                if (distance > MaxDespawnRange || distance < MinSpawnRange)
                {
                    pos = Camera.main.transform.position +
                          Quaternion.Euler(0, Random.Range(0f, 360f), 0)*Vector3.forward*
                          Random.Range(MinSpawnRange, MaxDespawnRange);
                    RaycastHit hit;
                    Physics.Raycast(pos + Vector3.up*50, Vector3.down, out hit, 200, 1 << 8);
                    // SpawnAtGround puts the body 0.1 above the hit; otherwise its height is kept
                    // but clamped between just above the hit and the water level.
                    pos = new Vector3(pos.x,
                        SpawnAtGround ? hit.point.y + 0.1f : Mathf.Clamp(pos.y, hit.point.y + 0.1f, ActiveThing.WaterLevel),
                        pos.z);
                    distance = Vector3.Distance(Camera.main.transform.position, pos);
                }
                else
                {
                    break;
                }
            }
            return pos;
        }
    }
}

/*
 * Keeps every active spawn point on the map stocked with NPC fish and spawns fish, babies, eggs
 * and network players at random points near those spawns. Start sets the singleton, creates the
 * gameplay and server settings objects, loads the egg prefab and starts a coroutine that never
 * ends. Off clients, the coroutine visits one spawn entry per frame, sometimes moves an inactive
 * existing fish back to a spawn, and adds at most one new entity when the entry's count in
 * LivingEntity.FishAmountList is below its target. Every spawn path goes through SpawnStatic, then
 * SpawnFinal and, for eggs, SpawnEgg, so Start must have run before any of them is used.
 */
using Assets.Code.GameLogic;
using Assets.Code.GameLogic.Maps;
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.GameLogic.UI.Server;
using Assets.Code.Libaries.Generic;
using Assets.Code.Things;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Code.Maps
{
    public class NpcGenerator : MonoBehaviour
    {
        /// <summary>
        /// Egg prefab loaded in Start; SpawnEgg clones it, so eggs cannot be spawned before Start
        /// runs.
        /// </summary>
        public static EggSphere Egg;

        public static NpcGenerator Instance;

        /// <summary>
        /// Multiplier applied to predator targets in survival mode by ApplyPlayerSize.
        /// </summary>
        public float SurvivalPredatorRatio = 1;

        private Baby BabyPrefab
        {
            get
            {
                return MaterialManager.Asset.BabyPrefab;
            }
        }

        /// <summary>
        /// False on clients, so only a host, server or offline game fills spawns; the coroutine
        /// waits while this is false.
        /// </summary>
        public bool SpawnNPCs
        {
            get
            {
                return !CustomNetworkManager.IsClient;
            }
        }

        private void Start()
        {
            Instance = this;
            Gameplay.Create();
            ServerSettings.Create();
            Egg = Resources.Load<EggSphere>("NPCS/EggSphere");
            // The egg prefab and singleton must be set before the coroutine starts spawning.
            StartCoroutine(CheckAndSpawn());
        }

        private IEnumerator CheckAndSpawn()
        {
            // A 2 second realtime delay before the first pass, so the loop does not start on the
            // first frame.
            yield return new WaitForSecondsRealtime(2);
            while (true)
            {
                yield return null;
                while (!SpawnNPCs)
                {
                    yield return new WaitForSecondsRealtime(2f);
                }
                // Each key is the prefab that the spawn list belongs to; the end-of-frame wait
                // spreads the work to one entry per frame.
                foreach (var s in Map.Instance.ActiveSpawns)
                {
                    yield return new WaitForEndOfFrame();
                    var entity = s.Key;

                    // On a dedicated or host server, an entry is skipped unless the loaded
                    // settings list it by name with AllowBotSpawn set; with no server running, no
                    // filter applies.
                    if (CustomNetworkManager.IsServer)
                    {
                        if (!CustomNetworkManager.Instance.LoadedServerSettings.FishSpawnsEnabled.ContainsKey(entity.name))
                        {
                            continue;
                        }
                        if (!CustomNetworkManager.Instance.LoadedServerSettings.FishSpawnsEnabled[entity.name].AllowBotSpawn)
                        {
                            continue;
                        }
                    }

                    // Adds a zero entry so the count comparison below cannot throw on the first
                    // visit.
                    if (!LivingEntity.FishAmountList.ContainsKey(entity.name))
                    {
                        LivingEntity.FishAmountList.Add(entity.name, 0);
                    }

                    // Random.Range(0, 100) gives 0 to 99, so values 51 to 99 pass: roughly a 49%
                    // chance per pass for prefabs marked Reteleport.
                    if (entity.Reteleport && UnityEngine.Random.Range(0, 100) > 50)
                    {
                        if (LivingEntity.Fishes.ContainsKey(entity.GetType()))
                        {
                            var hash = LivingEntity.Fishes[entity.GetType()];
                            if (hash != null)
                            {
                                // Picks a pseudo-random member by advancing the set's enumerator a
                                // random number of steps.
                                var e = (hash as HashSet<LivingEntity>).GetEnumerator();
                                for (int j = 0; j < UnityEngine.Random.Range(0, (hash as HashSet<LivingEntity>).Count - 1); j++)
                                {
                                    e.MoveNext();
                                }
                                if (e.Current != null)
                                {
                                    var ee = e.Current;
                                    // Only an inactive instance is moved. It is reparented under
                                    // the map root and placed near a random spawn of the same
                                    // prefab.
                                    if (ee != null && !ee.gameObject.activeInHierarchy)
                                    {
                                        ee.transform.parent = Map.Instance.Root.transform;
                                        var spawnList = Map.Instance.ActiveSpawns[entity];
                                        var spawn = spawnList[UnityEngine.Random.Range(0, spawnList.Count)];
                                        var pos = spawn.transform.position;

                                        var pos2 = pos + new Vector3(UnityEngine.Random.Range(-spawn.range, spawn.range), UnityEngine.Random.Range(-spawn.range, spawn.range), UnityEngine.Random.Range(-spawn.range, spawn.range)) * 0.7f;

                                        ee.transform.position = pos2;
                                    }
                                }
                            }
                        }
                    }

                    // Target population for this prefab; see ApplyPlayerSize.
                    int _neededFishCount = ApplyPlayerSize(entity);

                    if (LivingEntity.FishAmountList[entity.name] < _neededFishCount)
                    {
                        LivingEntity lastEntity = null;
                        var spawnList = Map.Instance.ActiveSpawns[entity];
                        var spawn = spawnList[UnityEngine.Random.Range(0, spawnList.Count)];
                        var pos = spawn.transform.position;

                        var adult = true;

                        // In survival, prefabs with a spawn type other than None come back as
                        // adults 90% of the time (0 to 89 out of 0 to 99), otherwise as a baby or
                        // egg. Targets below 3 always get an adult.
                        if (Gameplay.Instance.GameMode == Gameplay.Mode.Survival && entity.SpawnType != LivingEntity.SurvivalSpawnType.None)
                        {
                            adult = UnityEngine.Random.Range(0, 100) < 90;
                            if (_neededFishCount < 3)
                            {
                                adult = true;
                            }
                        }

                        // Each axis is offset uniformly within plus or minus spawn.range, then
                        // scaled by 0.7; a range of 10 gives at most plus or minus 7 per axis.
                        var pos2 = pos + new Vector3(UnityEngine.Random.Range(-spawn.range, spawn.range), UnityEngine.Random.Range(-spawn.range, spawn.range), UnityEngine.Random.Range(-spawn.range, spawn.range)) * 0.7f;

                        var f = SpawnStatic(entity, pos2, adult, true) as LivingEntity;
                        if (f != null)
                        {
                            if (lastEntity != null)
                            {
                                f.Confront(lastEntity);
                            }
                            lastEntity = f;
                            NetworkSpawn(f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Survival predators use SurvivalPredatorRatio times GetMaxCount, truncated and clamped to
        /// at least 1. For example, ratio 0.5 with max 5 gives 2, and ratio 0.1 with max 5 gives 0,
        /// raised to 1. All other cases truncate GetMaxCount.
        /// </summary>
        public int ApplyPlayerSize(LivingEntity entity)
        {
            if (Gameplay.Instance.GameMode == Gameplay.Mode.Survival)
            {
                if (entity is Predator)
                {
                    return Mathf.Clamp((int)(SurvivalPredatorRatio * entity.GetMaxCount()), 1, 9999);
                }
            }
            return (int)entity.GetMaxCount();
        }

        /// <summary>
        /// Spawns a player-owned adult near a random spawn of the given prefab, or of its skin at
        /// index skin when skin is not -1. It then registers the object as the player for the
        /// connection under the given controller id, cast to short.
        /// </summary>
        public ActiveThing SpawnANetworkPlayer(LivingEntity fish, int skin, NetworkConnection conn, int playerControlledID)
        {
            var r = default(ActiveThing);

            var spawnList = Map.Instance.ActiveSpawns[fish];
            var spawn = spawnList[UnityEngine.Random.Range(0, spawnList.Count)];
            var pos = spawn.transform.position;


            var pos2 = pos + new Vector3(UnityEngine.Random.Range(-spawn.range, spawn.range), UnityEngine.Random.Range(-spawn.range, spawn.range), UnityEngine.Random.Range(-spawn.range, spawn.range)) * 0.7f;

            if (skin != -1)
            {
                r = SpawnStatic(fish.Skins[skin], pos2, true, false);
            }
            else
            {
                r = SpawnStatic(fish, pos2, true, false);
            }

            var le = r as LivingEntity;
            if (le != null)
            {
                // Marks the entity as driven by its player rather than by local logic.
                le.IsContolledExternaly = true;
            }

            NetworkServer.AddPlayerForConnection(conn, r.gameObject, (short)playerControlledID);

            return r;
        }

        /// <summary>
        /// Spawns near a random spawn point of the prefab and network-spawns through SpawnStatic. A
        /// skin index of -1 means the base prefab.
        /// </summary>
        public ActiveThing Spawn(LivingEntity fish, bool adult = true, int skin = -1)
        {
            ActiveThing r = default(ActiveThing);

            var spawnList = Map.Instance.ActiveSpawns[fish];
            var spawn = spawnList[UnityEngine.Random.Range(0, spawnList.Count)];
            var pos = spawn.transform.position;

            var pos2 = pos + new Vector3(UnityEngine.Random.Range(-spawn.range, spawn.range), UnityEngine.Random.Range(-spawn.range, spawn.range), UnityEngine.Random.Range(-spawn.range, spawn.range)) * 0.7f;

            if (skin != -1)
            {
                r = SpawnStatic(fish.Skins[skin], pos2, adult, true);
            }
            else
            {
                r = SpawnStatic(fish, pos2, adult, true);
            }
            return r;
        }

        /// <summary>
        /// Does nothing off the server. On the server, it spawns the object for all clients with
        /// authority given to the server's own local client connection.
        /// </summary>
        public static void NetworkSpawn(ActiveThing r)
        {
            if (CustomNetworkManager.IsServer)
            {
                NetworkServer.SpawnWithClientAuthority(r.gameObject, CustomNetworkManager.ServerToLocalClientConnection);
                Debug.Log($"Spawining {r} wiht: {CustomNetworkManager.ServerToLocalClientConnection.address}");
            }
        }

        /// <summary>
        /// Spawns at an exact position instead of a spawn point.
        /// </summary>
        public ActiveThing Spawn(LivingEntity fish, Vector3 pos, bool adult = true)
        {
            ActiveThing r = default(ActiveThing);
            r = SpawnStatic(fish, pos, adult);
            NetworkSpawn(r);
            return r;
        }

        /// <summary>
        /// Chooses what to create. In survival, a non-adult Fish whose spawn type is not None
        /// becomes a baby, using its SpecialBaby prefab or the shared baby prefab, linked back to
        /// the adult fish. For the Egg spawn type, the baby is wrapped in an egg, and the egg is
        /// returned instead. Everything else is instantiated directly. networkSpawn controls
        /// whether the result is announced to clients.
        /// </summary>
        private ActiveThing SpawnStatic(LivingEntity entity, Vector3 pos, bool adult = true, bool networkSpawn = true)
        {
            ActiveThing r = default(ActiveThing);

            if (Gameplay.Instance.GameMode == Gameplay.Mode.Survival && entity is Fish && !adult && entity.SpawnType != LivingEntity.SurvivalSpawnType.None)
            {
                var baby = SpawnFinal((entity.SpecialBaby == null) ? BabyPrefab : entity.SpecialBaby as LivingEntity, pos, false, entity.SpecialBaby == null ? entity.MinSize : entity.SpecialBaby.MinSize) as Baby;
                baby.AdultFish = entity as Fish;
                if (entity.SpawnType == LivingEntity.SurvivalSpawnType.Egg)
                {
                    var egg = SpawnEgg(baby);
                    egg.ToHatchAdultType = entity.GetType();
                    // The egg's renderer and its first child's renderer both get the material
                    // chosen for this adult type.
                    egg.GetComponent<Renderer>().sharedMaterial = egg.GetMaterial(entity);
                    egg.transform.GetChild(0).GetComponent<Renderer>().sharedMaterial = egg.GetMaterial(entity);
                    r = egg;
                }
                else
                {
                    r = baby;
                }
            }
            else
            {
                r = SpawnFinal(entity, pos);
            }

            if (networkSpawn)
            {
                NetworkSpawn(r);
            }

            return r;
        }

        /// <summary>
        /// Instantiates the prefab with a small random tilt of up to 1 degree on x and z, resets it
        /// to minimum size and level 1, and records the spawn position as Home and the source
        /// prefab in Refe. Throws if instantiation fails. With withEgg, the fish is shrunk to 0.1
        /// and hidden inside a new egg.
        /// </summary>
        public static LivingEntity SpawnFinal(LivingEntity fish, Vector3 pos, bool withEgg = false, float scaleMultiplier = -1)
        {
            var go = Instantiate(fish.gameObject, pos, Quaternion.Euler(new Vector3(UnityEngine.Random.Range(-1f, 1f), 0, UnityEngine.Random.Range(-1f, 1f)))) as GameObject;
            if (go == null)
            {
                throw new Exception("Bad spawn final: " + fish.name);
            }
            var r = go.GetComponent<LivingEntity>();

            r.Scale = r.MinSize;
            r.Level = 1;

            if (withEgg)
            {
                r.Scale = 0.1f;
                var e = SpawnEgg(r);
                e.ToHatchAdultType = r.GetType();
                e.GetComponent<Renderer>().sharedMaterial = e.GetMaterial(r);
                e.transform.GetChild(0).GetComponent<Renderer>().sharedMaterial = e.GetMaterial(r);
            }

            r.Home = pos;
            r.Refe.Prefab = fish.gameObject;
            return r;
        }

        /// <summary>
        /// Creates an egg at the baby's position and deactivates the baby until it hatches. A crab
        /// egg starts at the crab's MinSize and other eggs start at 0.1. OnHatch moves the baby to
        /// the egg's parent, position and rotation, shows it again, and sets its scale to MinSize
        /// for crabs or 0.2 otherwise. The egg is network-spawned here, so callers do not need to
        /// do it.
        /// </summary>
        public static EggSphere SpawnEgg(LivingEntity baby)
        {
            var egg = (Instantiate(Egg.gameObject, baby.transform.position, Quaternion.identity) as GameObject).GetComponent<EggSphere>();
            baby.gameObject.SetActive(false);

            baby.GetComponent<Assets.Code.GameLogic.Things.Referencing.ResourceReference>().Prefab = baby.gameObject;
            if (baby is Assets.Code.GameLogic.Things.Crabs.Crab)
            {
                egg.Scale = baby.MinSize;
            }
            else
            {
                egg.Scale = 0.1f;
            }
            egg.ToHatch = baby;
            egg.OnHatch = () =>
            {
                baby.transform.parent = egg.transform.parent;
                baby.transform.position = egg.transform.position;
                baby.transform.rotation = egg.transform.rotation;
                baby.gameObject.SetActive(true);
                if (baby is Assets.Code.GameLogic.Things.Crabs.Crab)
                {
                    baby.Scale = baby.MinSize;
                }
                else
                {
                    baby.Scale = 0.2f;
                }
            };
            NetworkSpawn(egg);
            return egg;
        }

        /// <summary>
        /// Uses the same random-offset rule as the spawner; the prefab must have an entry in
        /// ActiveSpawns or the lookup throws.
        /// </summary>
        public static Vector3 FindPositionToSpawn(LivingEntity e)
        {
            var spawnList = Map.Instance.ActiveSpawns[e];
            var spawn = spawnList[UnityEngine.Random.Range(0, spawnList.Count)];
            var pos = spawn.transform.position + new Vector3(UnityEngine.Random.Range(-spawn.range, spawn.range), UnityEngine.Random.Range(-spawn.range, spawn.range), UnityEngine.Random.Range(-spawn.range, spawn.range)) * 0.7f;
            return pos;
        }
    }
}

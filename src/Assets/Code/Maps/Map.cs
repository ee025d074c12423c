/*
 * Scene-level map component reached through the static Instance. On Awake it resets the static
 * nest collections. In play mode it also creates any missing global managers, groups NPC spawn
 * points by fish for the current game mode and fences the map with four box walls. It hands out
 * integer IDs to things and tracks the active ones in ActiveThings. With ExecuteInEditMode, Awake
 * also runs in the editor, where only Instance, the nest reset and SunColor are set.
 */
using System;
using System.Collections.Generic;
using Assets.Code.GameLogic;
using Assets.Code.GameLogic.Audio;
using Assets.Code.GameLogic.Things;
using Assets.Code.GameLogic.UI.Server;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Generic;
using Assets.Code.Things;
using Assets.Code.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Controls = Assets.Code.UI.Settings.Controls;
using Object = UnityEngine.Object;

namespace Assets.Code.Maps
{
    [ExecuteInEditMode]
    public class Map : MonoBehaviour
    {
        public MapQuadTree Root;
        /// <summary>
        /// Holds the most recently awakened Map.
        /// </summary>
        [SerializeField] public static Map Instance { get; private set; }
        public Light Sun;
        public List<NPCSpawn> NpcSpawns;
        public List<ActiveThing> ActiveThings = new List<ActiveThing>();

        public bool isHosting { get; set; }

        [HideInInspector]
        public Dictionary<LivingEntity, List<NPCSpawn>>  ActiveSpawns { get; private set; } 

        [Range(0.1f, 50)] public float FishAmount = 1;
        [Range(0.66f, 15)] public float FogDensity = 1;
        [Range(5, 500)] public float MaxDepth = 40;
        [Range(0.1f, 2f)] public float Lightness = 1;

        public Color FogColor;
        public Color WaterColor;

        public Color SunColor { get; set; }
        public bool IsKoridor;
        public Transform StartCameraRoot;
        public float AdditionalAperture;

        private void Awake()
        {
            Instance = this;
            Nest.TotalNests = new List<Nest>();
            Nest.AllNests = new Dictionary<Type, List<Nest>>();
            if (Application.isPlaying)
            {
                if (!InGameCamera.Exists)
                {
                    InGameCamera.Create();
                }
                if (!UICamera.Exists)
                {
                    UICamera.Create();
                }
                if (!Controls.Exists)
                {
                    Controls.Create();
                }
                if (!GFX.Exists)
                {
                    GFX.Create();
                }
                if (!Gameplay.Exists)
                {
                    Gameplay.Create();
                }
                if (!ServerSettings.Exists)
                {
                    ServerSettings.Create();
                }
                if (!Audiomanager.Exists)
                {
                    Audiomanager.Create();
                }
                ActiveSpawns = new Dictionary<LivingEntity, List<NPCSpawn>>();
                foreach (NPCSpawn s in NpcSpawns)
                {
                    if (s == null || s.fish == null)
                        continue;
                    // Spawns marked Normal are used in every mode; others only when they match the
                    // current game mode.
                    if ((s.Mode != Gameplay.Mode.Normal && s.Mode != Gameplay.Instance.GameMode)) continue;
                    if (!ActiveSpawns.ContainsKey(s.fish))
                    {
                        ActiveSpawns.Add(s.fish, new List<NPCSpawn>());
                    }
                    ActiveSpawns[s.fish].Add(s);
                }

                // Each wall is one map size thick and 200 tall, together fencing 0 to size.x in x
                // and 0 to size.y in z of Root's local space: for size 100 by 80, the first spans
                // x from -100 to 100 and z from -80 to 0.
                Vector2 mapSize = Root._size;
                BoxCollider b1 = Root.gameObject.AddComponent<BoxCollider>();
                b1.size = new Vector3(mapSize.x*2, 200, mapSize.y);
                b1.center = new Vector3(0, 0, -mapSize.y/2);

                BoxCollider b2 = Root.gameObject.AddComponent<BoxCollider>();
                b2.size = new Vector3(mapSize.x, 200, mapSize.y*2);
                b2.center = new Vector3(-mapSize.x/2, 0, 0);

                BoxCollider b3 = Root.gameObject.AddComponent<BoxCollider>();
                b3.size = new Vector3(mapSize.x, 200, mapSize.y*2);
                b3.center = new Vector3(mapSize.x + mapSize.x/2, 0, 0);

                BoxCollider b4 = Root.gameObject.AddComponent<BoxCollider>();
                b4.size = new Vector3(mapSize.x*2, 200, mapSize.y);
                b4.center = new Vector3(0, 0, mapSize.y + mapSize.y/2);
            }
            // Keeps the sun's starting colour.
            SunColor = Sun.color;
        }

        private int _nextFreeId = 0;

        public void Add(Thing thing)
        {
            // Both Add overloads share one counter, so IDs are unique within this Map and are not
            // reused after removal.
            int id = _nextFreeId++;
            thing.ID = id;
        }

        public void Add(ActiveThing thing)
        {
            int id = _nextFreeId++;
            thing.ID = id;
            ActiveThings.Add(thing);
        }

        public void Remove(Thing thing)
        {
        }

        public void Remove(ActiveThing thing)
        {
            // Removes only from the list; the ID is not freed.
            ActiveThings.Remove(thing);
        }
    }
}

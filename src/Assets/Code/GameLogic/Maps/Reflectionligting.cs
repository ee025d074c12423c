/*
 * Covers a map with a grid of realtime reflection probes, one per square cell, and renders them
 * once a few seconds after the grid is built. OnEnable destroys any earlier probes and rebuilds
 * the grid from the map's root size and Step, which OnValidate derives from the wanted probe
 * count. Graphics quality switches the object on or off, and each re-enable rebuilds the grid.
 */
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Maps;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Graphics = Assets.Code.GameLogic.UI.Settings.Graphics;

namespace Assets.Code.GameLogic.Maps
{
    public class Reflectionligting : MonoBehaviour
    {
        public float Step;
        public Map map;
        public int Reflections = 100;
        public float Intensity = 1;

        [HideInInspector]
        public List<ReflectionProbe> Probes;

        void Start()
        {

            OnEnable();

            gameObject.SetActive(Graphics.Quality >= 3);
            Graphics.OnQualityChange += QualityCHange;
        }

        void OnDestroy()
        {
            Graphics.OnQualityChange -= QualityCHange;
        }

        void QualityCHange(int obj)
        {
            gameObject.SetActive(obj > 3);
        }

        private void OnEnable()
        {
            foreach (var go in Probes)
            {
                Destroy(go.gameObject);
            }
            Probes.Clear();


            for (int j = 0; j < map.Root._size.y / Step; j++)
            {
                for (int i = 0; i < map.Root._size.x / Step; i++)
                {
                    var probe = new GameObject("p " + i * Step + " " + j * Step).AddComponent<ReflectionProbe>();
                    probe.size = new Vector3(Step, 100, Step);
                    probe.clearFlags = UnityEngine.Rendering.ReflectionProbeClearFlags.SolidColor;
                    probe.mode = UnityEngine.Rendering.ReflectionProbeMode.Realtime;
                    // Probes do not refresh on their own, so they stay blank until RenderProbes
                    // draws them.
                    probe.refreshMode = UnityEngine.Rendering.ReflectionProbeRefreshMode.ViaScripting;
                    probe.resolution = 64;
                    probe.cullingMask = (1 << 1) | (1 << 8);
                    probe.intensity = Intensity;
                    probe.transform.parent = this.transform;

                    RaycastHit hit;
                    // Casts down from height 50 at the cell centre (with Step 20, i 0 gives x 10)
                    // and lifts the probe 10 units above the hit. If nothing is hit, the probe
                    // sits at height 0.
                    if (Physics.Raycast(new Vector3(i * Step + Step / 2f, 50, j * Step + Step / 2f), Vector3.down, out hit, 256f))
                    {
                        probe.transform.position = new Vector3(i * Step + Step / 2f, hit.point.y + 10, j * Step + Step / 2f);
                    }
                    else
                    {
                        probe.transform.position = new Vector3(i * Step + Step / 2f, 0, j * Step + Step / 2f);
                    }
                    Probes.Add(probe);
                }
            }

            StartCoroutine(RenderProbes(5));

        }

        IEnumerator RenderProbes(float f)
        {
            yield return new WaitForSeconds(f);
            foreach (var probe in Probes)
            {
                probe.RenderProbe();
            }
        }

        private void OnValidate()
        {
            // Picks the cell side so the map area splits into about Reflections squares. A 200 by
            // 200 map with 100 reflections gives Step = sqrt(40000 / 100) = 20, which makes a 10
            // by 10 grid.
            Step = Mathf.Sqrt(map.Root._size.x * map.Root._size.y / Reflections);
        }
    }
}

/*
 * Drifts the object along its up axis with random tumbling, sinking toward the water level. On the
 * first Update it gives the mesh per-instance shader values through a MaterialPropertyBlock. About
 * one frame in ten it checks the distance to the in-game camera; beyond DistanceToDisappear it
 * relocates near the main camera, either to a spawn point shared by all instances or to a fresh
 * point. Every frame it sends a wrapped progress value to the shader. Because of
 * ExecuteInEditMode, Update also runs in the editor.
 */
using Assets.Code.Generic;
using Assets.Code.GameLogic;
using UnityEngine;

namespace Assets.Code.Scripts.misc
{
    [ExecuteInEditMode]
    public class SpookyWormScript : MonoBehaviour
    {
        public bool SpawnAtGround;
        public float MAXSpeed = 1;
        public float MINSpeed = 0.1f;
        MeshRenderer _renderer;

        /// <summary>
        /// Static, so every instance reuses the same point; it starts at the origin until a
        /// relocation refreshes it.
        /// </summary>
        static Vector3 HotSpawn = Vector3.zero;
        MaterialPropertyBlock _block;

        /// <summary>
        /// Replaced by a random value between MINSpeed and MAXSpeed when the block is created.
        /// </summary>
        float _defaultSpeed = 1f;
        Vector3 _lastWorldPosition;

        float _totalDistance = 0;

        float _distanceToCamera = 5;
        public float DistanceToDisappear = 25;
        public float DistanceToAppear = 10;

        public bool DoHotSpawn = true;
        public bool DoColorChange = true;
        public bool DoAnimCHange = true;

        void Update()
        {
            var tr = transform.position;
            // Above the water level the object sinks one unit per second.
            if (tr.y > ActiveThing.WaterLevel)
                tr.y -= Time.deltaTime;

            transform.position = tr + (transform.up * Time.deltaTime * _defaultSpeed);

            // Per-axis rates between -100 and 180 degrees per second average +40, so the tumbling
            // drifts one way over time.
            transform.rotation *= Quaternion.Euler(new Vector3(
                                                             Random.Range(-100f, 180f),
                                                             Random.Range(-100f, 180f),
                                                             Random.Range(-100f, 180f)
                                                             ) * Time.deltaTime);


            if (_renderer == null)
                _renderer = GetComponentInChildren<MeshRenderer>();

            // The block stays non-null afterwards, so each instance picks its tint, speed and
            // animation offsets only once.
            if (_block == null)
            {
                _block = new MaterialPropertyBlock();

                if (DoColorChange)
                {
                    // Dark random tint, up to 0.2 per channel.
                    _block.SetColor("_InstancedColor", new Color(
                            Random.Range(0, 0.2f),
                            Random.Range(0, 0.2f),
                            Random.Range(0, 0.2f)));
                }
                else
                {
                    _block.SetColor("_InstancedColor", new Color(1,1,1));
                }

                _defaultSpeed = Random.Range(MINSpeed, MAXSpeed);

                _block.SetFloat("_Speed", _defaultSpeed);

                if (DoAnimCHange)
                {
                    _block.SetFloat("_Anim", Random.Range(0f, 0.5f));
                    _block.SetFloat("_Anim2", Random.Range(0f, 0.5f));
                }

                _renderer.SetPropertyBlock(_block);
            }

            if (Random.Range(0, 100) > 90)
            {
                _distanceToCamera = Vector3.Distance(transform.position, Monosingleton<InGameCamera>.Instance.transform.position);
                if (_distanceToCamera > DistanceToDisappear)
                {
                    if (DoHotSpawn)
                    {
                        // Only 9 in 100 relocations pick a new shared point; the rest reuse the
                        // current one.
                        if (Random.Range(0, 100) > 90)
                        {
                            HotSpawn = GetNicePosition();
                        }

                        transform.position = HotSpawn;
                    }
                    else
                    {
                        transform.position = GetNicePosition();
                    }

                    transform.rotation *= Quaternion.Euler(new Vector3(
                     Random.Range(-180f, 180f),
                     Random.Range(-180f, 180f),
                     Random.Range(-180f, 180f)
                     ));
                }
            }

            // tr holds the position after sinking but before the forward move. Its squared step
            // since the last frame is added and wrapped by Mathf.Repeat into [0, 1): 0.7 plus 0.5
            // becomes 0.2.
            var currentWorldEulerPosition = tr;
            var distance = Vector3.SqrMagnitude(_lastWorldPosition - currentWorldEulerPosition);

            _totalDistance += distance;
            _totalDistance = Mathf.Repeat(_totalDistance, 1);
            _lastWorldPosition = currentWorldEulerPosition;

            _block.SetFloat("_ExtraProgress", _totalDistance);

            _renderer.SetPropertyBlock(_block);
        }

        /// <summary>
        /// Up to five tries for a point DistanceToAppear..DistanceToDisappear from the main camera.
        /// Each try casts down onto layer 8 to set the height, and the last candidate is returned
        /// if none fits.
        /// </summary>
        Vector3 GetNicePosition()
        {
            var position = Vector3.zero;
            float dist = Vector3.Distance(Camera.main.transform.position, position);

            for (var i = 0; i < 5; i++)
            {
                if (dist > DistanceToDisappear || dist < DistanceToAppear)
                {
                    position = Camera.main.transform.position +
                               (Quaternion.Euler(0, Random.Range(0f, 360f), 0) * Vector3.forward) *
                               Random.Range(DistanceToAppear, DistanceToDisappear);
                    RaycastHit hit2;

                    Physics.Raycast(position + Vector3.up * 50, Vector3.down, out hit2, 200, 1 << 8);

                    position = new Vector3(position.x,
                       SpawnAtGround ?
                                            hit2.point.y + .1f :
                       Mathf.Clamp(position.y, hit2.point.y + 0.1f, ActiveThing.WaterLevel),
                       position.z);
                    dist = Vector3.Distance(Camera.main.transform.position, position);
                }
                else
                    break;
            }
            return position;
        }
    }
}

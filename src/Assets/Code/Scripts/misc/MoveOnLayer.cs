/*
 * Moves the object across surfaces on the chosen layers: it casts rays from its position and heads
 * for the first hit, placed a little above the surface along its normal. Start picks the first
 * target. Update steps toward the target, turns to face it with the surface normal as up, and
 * picks a new target once close enough. About one frame in ten, Update measures the distance to
 * the in-game camera. Past DistanceToDisappear, it moves the object to a spot near the main
 * camera, clears its trail and aims it at a dummy target so the next frame searches from the new
 * spot.
 */
using Assets.Code.Generic;
using Assets.Code.GameLogic;
using Assets.Code.GameLogic.Things.Actions;
using UnityEngine;

namespace Assets.Code.Scripts.misc
{
    public class MoveOnLayer : MonoBehaviour
    {
        public float Damping = 0.1f;
        public float Frequency = 0.8f;
        /// <summary>
        /// Distance above the hit surface, along its normal, at which each target point is placed.
        /// </summary>
        public float HeightOffset = 0.1f;
        public float Speed = 10;
        /// <summary>
        /// Base ray length; the length actually cast is Step times dist.
        /// </summary>
        public float Step = 3;
        public LayerMask Layer;
        public bool SpawnAtGround;
        public bool debug;

        /// <summary>
        /// Ray length multiplier. GenerateNextPath adds 0.01 for each direction that misses and
        /// resets it to 1 on a hit; it carries over between calls, so after 10 misses rays are 1.1
        /// × Step long.
        /// </summary>
        float dist = 1;
        float _distanceToCamera = 25;
        public float DistanceToDisappear = 25;
        public float DistanceToAppear = 10;
        Vector3 _home;

        /// <summary>
        /// Current target. Node is a struct, so until Start runs it sits at the origin with a zero
        /// normal.
        /// </summary>
        Node _nextPoint;
        Vector3 cPos;
        
        TrailRenderer _trailRenderer;

        private void Start ()
        {
            GenerateNextPath();
            _trailRenderer = this.GetComponentInChildren<TrailRenderer>();
        }
        
        void Update ()
        {
           cPos = transform.position;

            // The squared-distance threshold grows with Speed: at Speed 10 a new target is chosen
            // once within 1 unit (0.1 × 10 = 1, and its square root is 1).
            if (Vector3.SqrMagnitude(_nextPoint.pos - cPos) < 0.1f * Speed)
                GenerateNextPath();
            
            // The target's surface normal is used as up, so the object lies along the surface it
            // travels over.
            var targetqwat = Quaternion.LookRotation((_nextPoint.pos - cPos).normalized, _nextPoint.Normal);

            cPos = Vector3.MoveTowards(cPos, _nextPoint.pos, Time.deltaTime*Speed);

            transform.position = cPos;
            // RotateTowards caps the turn at Time.deltaTime × 10 degrees, then Lerp closes a
            // further fraction Time.deltaTime × 10 of the remaining gap.
            transform.rotation = Quaternion.RotateTowards(transform.rotation, targetqwat, Time.deltaTime*10);
            transform.rotation = Quaternion.Lerp(transform.rotation, targetqwat, Time.deltaTime * 10);

            // Random.Range with ints excludes the upper bound, so only 91–99 pass: 9 frames in 100
            // check the camera distance.
            if (Random.Range(0, 100) > 90)
            {
                _distanceToCamera = Vector3.Distance(cPos, Monosingleton<InGameCamera>.Instance.transform.position);
                if (_distanceToCamera > DistanceToDisappear)
                {
                    transform.position = GetNicePosition();
                    _home = transform.position;
                    _trailRenderer.Clear();
                    // The dummy target sits 0.001 ahead, well inside the Speed-based threshold, so
                    // the next Update calls GenerateNextPath from the new position.
                    _nextPoint = new Node { Normal = Vector3.up, pos = transform.position + (transform.forward * 0.001f) };

                    transform.rotation *= Quaternion.Euler(new Vector3(
                        Random.Range(-180f, 180f),
                        Random.Range(-180f, 180f),
                        Random.Range(-180f, 180f)
                    ));
                }
            }
        }

        /// <summary>
        /// Casts one ray along each HQBoidHelper.directions entry. Each direction is rotated by a
        /// blend 45% of the way from the current rotation toward a random rotation. The first hit
        /// on Layer, ignoring triggers, becomes the next target; if every ray misses, the old
        /// target stays.
        /// </summary>
        void GenerateNextPath()
        {
            var point = transform.position;
            var dirs = HQBoidHelper.directions;

            var anarticalOfc = Random.rotation;

            RaycastHit hit;

            for (var i = 0; i < dirs.Length; i++)
            {
                var cDir = Quaternion.Lerp(transform.rotation, anarticalOfc, 0.45f) *  dirs[i];
                if (debug)
                    Debug.DrawLine(point, point + (cDir) * Step * dist, Color.blue, 10);

                if(Physics.Raycast(point, cDir, out hit, Step * dist, Layer, QueryTriggerInteraction.Ignore))
                {
                    _nextPoint = new Node { pos = hit.point + (hit.normal * HeightOffset), Normal = hit.normal };
                    dist = 1;
                    break;
                }
                else
                {
                    dist += 0.01f;
                }
            }
        }

        void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(transform.position, _nextPoint.pos);
        }

        /// <summary>
        /// Starts from the world origin. Up to five times, while the distance to the main camera
        /// falls outside DistanceToAppear..DistanceToDisappear, it picks a random horizontal
        /// direction and a distance in that range. It then casts down from 50 units above onto
        /// layer 8 to set the height. For example, with 10..25 and the camera 40 units from the
        /// origin, the origin is rejected and a point 10–25 units out is tried. After five tries
        /// the last candidate is returned, even if it is still outside the range.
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
                               (Quaternion.Euler(0, Random.Range(0f, 360f), 0)*Vector3.forward) *
                               Random.Range(DistanceToAppear, DistanceToDisappear);
                    RaycastHit hit2;

                     Physics.Raycast(position + Vector3.up * 50, Vector3.down, out hit2, 200, 1 << 8);

                // The height is either 0.1 above the ground hit, or the candidate's own height
                // kept between that and ActiveThing.WaterLevel; the distance is then checked again
                // because the height change moves the point.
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

        /// <summary>
        /// Target point plus the surface normal used as up while facing it.
        /// </summary>
        struct Node
        {
            public Vector3 pos;
            public Vector3 Normal;
        }
    }
}

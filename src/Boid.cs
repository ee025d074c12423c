/*
 * Steers a rigidbody agent in a school. Trigger overlaps fill up to three neighbour slots and
 * record one LivingEntity on layer 10 to flee from. Update blends neighbour alignment and spacing,
 * fleeing, a pull downward above water, and occasional homeward and random turns into
 * TargetRotation, then rotates the body toward it. FixedUpdate caches position and velocity,
 * redirects velocity along the facing under water, pushes down above water, and adds forward
 * thrust while SpeedUp is set. Neighbours read Position, Velocity and Magnitude, so each boid sees
 * the others as of their last FixedUpdate.
 */
using System;
using Assets.Code;
using Assets.Code.Things;
using UnityEngine;

public class Boid : MonoBehaviour
{
    public float CalmSpeed = 0.1f;
    public float RunSpeed = 1.5f;

    /// <summary>
    /// Neighbour slots. _freeNeightbours counts the empty ones, so a value equal to this constant
    /// means no neighbours.
    /// </summary>
    private const int MAX_NEIGHTBOUR = 3;
    /// <summary>
    /// Spacing target, compared against squared distances; it also sets the rate at which energy
    /// recovers.
    /// </summary>
    private const float MAX_DISTANCE = 0.33f;
    private Vector3 Position;
    private Vector3 Velocity;
    private Quaternion Rotation;
    private Quaternion TargetRotation = Quaternion.identity;
    private float Magnitude;

    private bool Running;
    private bool SpeedUp = true;

    /// <summary>
    /// Scales run speed. It drains one per second while running and refills at 0.33 per second
    /// otherwise, always kept within 0.5..1.
    /// </summary>
    private float _energy = 1f;
    /// <summary>
    /// Ramps from 0 to 1 at one per second and scales neighbour steering. A layer 8 collision
    /// resets it to 0, and fleeing only steers once it is above 0.8.
    /// </summary>
    private float _rotateStrenght;

    private Rigidbody r;

    private Boid[] _neightbours;
    private LivingEntity _escape;

    private int _freeNeightbours;

    public static RaycastHit hit;
    public Vector3 Home { get; set; }
    /// <summary>
    /// Shared by all boids and set from difficulty in each Start, so the last Start to run decides
    /// it.
    /// </summary>
    public static float TotalSpeedModfier = 1f;

    void Start()
    {
        _neightbours = new Boid[MAX_NEIGHTBOUR];
        _freeNeightbours = MAX_NEIGHTBOUR;

        r = GetComponent<Rigidbody>();
        // Gives an initial velocity; FixedUpdate only redirects velocity when Magnitude is above
        // zero.
        r.AddForce(UnityEngine.Random.insideUnitSphere);

        // Captured here so that entering water restores these values.
        var drag = r.drag;
        var adrag = r.angularDrag;

        var food = GetComponent<Food>();
        if(food)
        {
            food.OnEnterWater += () =>
                                     {
                                         r.drag = drag;
                                         r.angularDrag = adrag;
                                     };

            // Any damage disables the component, which stops both Update and FixedUpdate.
            food.OnTakeDamage += (f, thing, arg3) => { enabled = false; };
        }

        // 1 at Normal, 1.2 at Hard and above, and 0.8 for any other difficulty.
        TotalSpeedModfier = 0.8f;

        if(Assets.Code.GameLogic.UI.Settings.Gameplay.Diff == Assets.Code.GameLogic.UI.Settings.Gameplay.Difficult.Normal)
        {
            TotalSpeedModfier = 1f;

        }
        if((int)Assets.Code.GameLogic.UI.Settings.Gameplay.Diff >= (int)Assets.Code.GameLogic.UI.Settings.Gameplay.Difficult.Hard)
        {
            TotalSpeedModfier = 1.2f;
        }
    } 

    void Update()
    {
        if (r == null)
            return;

        TryToGetToCenterOfNeightbouringBoids();
        TryToMatchVelocityWithNeighbouringBoids();
        TryToKeepDistanceOffNeighbouringBoids();
        
        if (_escape != null)
        {
            // Faces away from a point ahead of the threat (Forward × Scale × Magnitude × 0.3),
            // blending 10 × deltaTime of the way each frame.
            if (_rotateStrenght > 0.8f)
                TargetRotation = Quaternion.Lerp(TargetRotation,
                                                       Quaternion.LookRotation(Position - (_escape.Position +
                                                                              _escape.Forward*_escape.Scale*
                                                                              _escape.Magnitude*0.3f)),
                                                       Time.deltaTime*10f);

            // Spacing runs a second time while fleeing, after the flee turn.
            TryToKeepDistanceOffNeighbouringBoids();
        }

        Running = _escape != null;
        if (Running)
        {
            SpeedUp = true;
        }

        Rotation = r.rotation;

        if (Position.y > ActiveThing.WaterLevel)
        {
            
            // Above water, each frame blends 2.5% of the way toward straight down.
            TargetRotation = Quaternion.Lerp(TargetRotation,
                                             Quaternion.LookRotation(Vector3.down), 0.025f);
        }
            

        // Roughly 10% of frames turn 30% toward Home; the tiny forward term keeps LookRotation
        // from receiving a zero vector when the boid sits at Home.
        if (UnityEngine.Random.Range(0, 100f) > 90)
        {
            TargetRotation = Quaternion.Lerp(TargetRotation,
                                             Quaternion.LookRotation(Home - Position + Vector3.forward*0.0001f),
                                             0.3f);
        }
        if (UnityEngine.Random.Range(0, 100f) > 95)
            TargetRotation = Quaternion.Lerp(TargetRotation,
                                             Quaternion.LookRotation(UnityEngine.Random.insideUnitSphere), 0.1f);


        // Turns at up to 3000 degrees per second while running and 720 otherwise.
        r.MoveRotation(Quaternion.RotateTowards(Rotation, TargetRotation, Time.deltaTime * ((Running) ? 3000 : 720)));
        _rotateStrenght = Mathf.MoveTowards(_rotateStrenght, 1, Time.deltaTime);
    }


    void FixedUpdate()
    {
        if (r == null)
            return;

        Position = r.position;
        Velocity = r.velocity;
        Magnitude = Velocity.magnitude;

        // Roughly 2% of physics steps toggle thrust on or off.
        if (UnityEngine.Random.Range(0, 100f) > 98)
            SpeedUp = !SpeedUp;

        if (Magnitude > 0)
        {
            // Under water the speed is kept but the direction follows Rotation, cached in Update,
            // so the body moves where it faces.
            if (Position.y < ActiveThing.WaterLevel)
                r.velocity = Rotation*Vector3.forward*Magnitude;
            else
                r.AddForce(Vector3.down*3f, ForceMode.VelocityChange);
        }

        if (SpeedUp)
        {

            // A boid with no neighbours gets only 66% of the thrust.
            var modifierPenalty = (_freeNeightbours == MAX_NEIGHTBOUR) ? 0.66f : 1f;

            if (Running)
                _energy -= Time.fixedDeltaTime;
            else
                _energy += Time.fixedDeltaTime*MAX_DISTANCE;
            _energy = Mathf.Clamp(_energy, 0.5f, 1f);
            // Example with a fixed step of 0.02, both modifiers at 1 and energy at 1: running at
            // RunSpeed 1.5 adds 1.5 × 0.4 = 0.6 per step, while calm at 0.1 adds 0.04.
            r.AddRelativeForce(modifierPenalty*TotalSpeedModfier*Vector3.forward*((Running) ? RunSpeed * _energy : CalmSpeed) *
                               (20f*Time.fixedDeltaTime), ForceMode.VelocityChange);
        }
    }

    /// <summary>
    /// Averages neighbour velocities, seeded with a small forward vector so LookRotation never gets
    /// zero. It turns toward the average at up to 300° per second scaled by _rotateStrenght, and
    /// sets SpeedUp when this boid is more than 0.1 slower than the group's mean speed.
    /// </summary>
    void TryToMatchVelocityWithNeighbouringBoids()
    {
        if (_freeNeightbours != MAX_NEIGHTBOUR)
        {
            var everage = Vector3.forward * 0.01f;
            var groupSpeed = 0f;

            var amount = 0;

            for (int i = 0; i < _neightbours.Length; i++)
            {
                if (_neightbours[i] != null)
                {
                    amount++;
                    everage += _neightbours[i].Velocity;
                    groupSpeed += _neightbours[i].Magnitude;
                }
            }

            if (amount > 0)
            {
                everage /= amount;
                TargetRotation = Quaternion.RotateTowards(TargetRotation, Quaternion.LookRotation(everage), 300f*Time.deltaTime*_rotateStrenght);
                SpeedUp = SpeedUp || Magnitude + 0.1f < groupSpeed/amount;
            }
        }
    }

    /// <summary>
    /// Squared distances are compared with 0.297 and 0.363. Closer neighbours turn the boid away at
    /// 300° per second, farther ones turn it toward them at 150° per second, and a sum of squared
    /// distances above 0.66 sets SpeedUp.
    /// </summary>
    void TryToKeepDistanceOffNeighbouringBoids()
    {
        if (_freeNeightbours != MAX_NEIGHTBOUR)
        {
            var amount = 0;
            var fullDistanceSqr = 0f;
            const float lowestDistance = MAX_DISTANCE*0.9f;
            const float highestDistance = MAX_DISTANCE*1.1f;

            for (int i = 0; i < _neightbours.Length; i++)
            {
                if (_neightbours[i] != null)
                {
                    var diff = _neightbours[i].Position - Position;
                    var distanceSqr = Vector3.SqrMagnitude(diff);

                    fullDistanceSqr += distanceSqr;
                    amount++;

                    if(distanceSqr < lowestDistance)
                        TargetRotation = Quaternion.RotateTowards(TargetRotation,
                                                                  Quaternion.LookRotation(Position -
                                                                                          _neightbours[i].Position),
                                                                  300f*Time.deltaTime*_rotateStrenght);
                    
                    else if(distanceSqr > highestDistance)
                        TargetRotation = Quaternion.RotateTowards(TargetRotation,
                                                                  Quaternion.LookRotation(_neightbours[i].Position -
                                                                                          Position),
                                                                  150f*Time.deltaTime*_rotateStrenght);
                   
                }
            }

            if (amount > 0)
            {
                SpeedUp = SpeedUp || fullDistanceSqr > MAX_DISTANCE*2f;
            }
        }
    }

    void TryToGetToCenterOfNeightbouringBoids()
    {

    }

    /// <summary>
    /// Index of the first empty slot, or -1 if all are full.
    /// </summary>
    private int GetFreeNeightBour()
    {
        for(int i = 0; i < _neightbours.Length;i++)
            if(_neightbours[i] == null)
                return i;
        return -1;
    }

    /// <summary>
    /// Slot holding b, or -1 if it is not a neighbour.
    /// </summary>
    private int GetNeightBour(Boid b)
    {
        for (int i = 0; i < _neightbours.Length; i++)
            if (_neightbours[i] == b)
                return i;
        return -1;
    }



    void OnCollisionEnter(Collision collision)
    {

       
        // On layer 8 contacts, snaps both the body and the target so that up follows the first
        // contact normal. It then zeroes _rotateStrenght, so neighbour steering and fleeing fade
        // back in over the next second.
        if(collision.collider.gameObject.layer == 8)
        {

            var contact = collision.contacts[0];
            var rot = Quaternion.FromToRotation(Vector3.up, contact.normal);
           

            
            TargetRotation = rot;
            r.MoveRotation(rot);
           _rotateStrenght = 0;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if(other != null)
        {
            // Random.Range with ints returns 0..9, so 6 in 10 overlaps with a free slot are
            // adopted as neighbours.
            if(_freeNeightbours > 0 && UnityEngine.Random.Range(0, 10) > 3f)
            {
                var boid = other.GetComponent<Boid>();
                if(boid)
                {
                    var freeIndex = GetFreeNeightBour();
                    _neightbours[freeIndex] = boid;
                    _freeNeightbours--;
                }
            }

           
            // Only the first threat is kept, until that same one exits.
            if(other.gameObject.layer == 10)
            {
                var le = other.gameObject.GetComponent<LivingEntity>();
                if(le != null)
                    if(_escape == null)
                        _escape = le;
            }
        }

        
    }

    void OnTriggerExit(Collider other)
    {
        if (other != null)
        {
            if (_freeNeightbours != MAX_NEIGHTBOUR)
            {
                var boid = other.GetComponent<Boid>();
                if (boid)
                {
                    // The slot is cleared only if this boid was adopted on entry.
                    var freeIndex = GetNeightBour(boid);
                    if (freeIndex != -1)
                    {
                        _neightbours[freeIndex] = null;
                        _freeNeightbours++;
                    }
                }
            }
            if (other.gameObject.layer == 10)
            {
                var le = other.gameObject.GetComponent<LivingEntity>();
                if (le != null)
                    if (_escape != null && le == _escape)
                        _escape = null;
            }
        }
    }
}

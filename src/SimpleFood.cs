/*
 * An eatable food item that reports a fixed experience value and records its position every frame.
 * When given an object to hide, it turns that object off while its rigidbody moves and back on
 * once it settles.
 */
using System;
using System.Collections.Generic;
using Assets.Code.GameLogic.Things;
using UnityEngine;

public class SimpleFood : MonoBehaviour, IEatable
{
    public int Exp = 1;    

    private Rigidbody rigidbody;
    public GameObject DisableObjectOnMove;

    public event Action<List<Assets.Code.Things.Food>> onDestroyToFood;
    public bool StraightUp;

    private bool _isMoving;
    private Vector3 _position;

    /// <summary>
    /// The setter acts only on a change, so the toggle and the StraightUp re-orientation run once
    /// per start or stop of movement.
    /// </summary>
    private bool IsMoving
    {
        get { return _isMoving; }
        set
        {
            if (_isMoving != value)
            {
                _isMoving = value;
                if (DisableObjectOnMove)
                {
                    DisableObjectOnMove.SetActive(!_isMoving);
                }
                if (StraightUp)
                {
                    // Keeps the current forward direction but rolls the object so its up points as
                    // near to world up as possible.
                    transform.rotation = Quaternion.LookRotation(transform.forward, Vector3.up);
                }
                
            }
        }
    }

    void Start()
    {
        Enabled = true;
        GetScale = transform.localScale.x;
        canBeEaten = true;

        rigidbody = GetComponent<Rigidbody>();
    }

    public float GetExpValue()
    {
        // Example: Exp 1 gives 0.1, and Exp 25 gives 2.5.
        return Exp /10f;
    }

    public bool IsPoisonous { get { return false; } }


    void Update()
    {
        Position = transform.position;
        if (DisableObjectOnMove && rigidbody != null)
        {
            // Moving means the rigidbody is awake and faster than 0.2 units per second.
            IsMoving = !rigidbody.IsSleeping() && rigidbody.velocity.magnitude > 0.2f;
        }
    }

    public bool canBeEaten { get; set; }

    public bool Enabled { get; set; }



    public Rigidbody GetRigidbody { get { return rigidbody; } set { } }

    public float GetScale { get; set; }


    public Vector3 Position
    {
        get { return _position; }
        private set { _position = value; }
    }
}

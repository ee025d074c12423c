using System;
using System.Collections.Generic;
using UnityEngine;

public interface IEatable
{
    Vector3 Position { get; }
    float GetScale { get; set; }
    Rigidbody GetRigidbody { get; }
    bool canBeEaten { get; set; }
    bool Enabled { get; set; }
    float GetExpValue();
    event Action<List<Assets.Code.Things.Food>> onDestroyToFood;
}

// Stands in for the Touch Bending asset's player listener: holds the speed the game sets; no foliage is bent.
using UnityEngine;

public class touchBendingPlayerListener : MonoBehaviour
{
    public float maxSpeed = 2f;
}

// Stands in for the JiggleBone script: a component the game finds and switches off; no bones are moved.
using UnityEngine;

public class JiggleBone : MonoBehaviour
{
}

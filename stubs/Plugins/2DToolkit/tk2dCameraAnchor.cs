// Stands in for 2D Toolkit's tk2dCameraAnchor: the game only looks it up; nothing is anchored on screen.
using UnityEngine;

public class tk2dCameraAnchor : MonoBehaviour
{
}

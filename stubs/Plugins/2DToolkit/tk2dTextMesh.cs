// Stands in for 2D Toolkit's tk2dTextMesh: holds the text, colour and scale that the game sets; no mesh is built.
using UnityEngine;

public class tk2dTextMesh : MonoBehaviour
{
    public string text = "";
    public Color color = Color.white;
    public Vector3 scale = Vector3.one;
}

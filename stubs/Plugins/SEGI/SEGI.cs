// Stands in for Sonic Ether's SEGI global illumination: holds the sky colour and sun the game sets; nothing is rendered.
using UnityEngine;

public class SEGI : MonoBehaviour
{
    public Color skyColor;
    public Light sun;
}

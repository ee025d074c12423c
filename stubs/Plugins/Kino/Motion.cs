// Stands in for Kino's Motion blur image effect: a component the game switches on and off; nothing is rendered.
using UnityEngine;

namespace Kino
{
    public class Motion : MonoBehaviour
    {
    }
}

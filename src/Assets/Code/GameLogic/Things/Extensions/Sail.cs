/*
 * Holds sail drag, speed and steering settings, and on Start hands itself to the Fish on the same
 * GameObject.
 */
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Extensions
{
    public class Sail : MonoBehaviour
    {
        public float Drag = 0.4f;
        public float MaxSpeed = 4f;
        public float SteeringStrenght = 5f;

        public bool RotateOnMove;
        public float RotateOnMoveMin = 0.1f;

        private void Start()
        {
            GetComponent<Code.Things.Fish>().SetSail(this);
        }
    }
}

/*
 * Pulls its rigidbody downward with a small constant force every physics step, in addition to any
 * gravity.
 */
using UnityEngine;

namespace Assets.Code.GameLogic.Things
{
    public class ChristmasDecorationPosition : MonoBehaviour
    {
        public Rigidbody r;
        // Use this for initialization
        void Start()
        {
            r = GetComponent<Rigidbody>();
        }

        void FixedUpdate()
        {
            r.AddForce(Vector3.down * 0.5f);
        }
    }
}

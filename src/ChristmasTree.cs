using Assets.Code.GameLogic.Things;
using Assets.Code.Maps;
using UnityEngine;

    public class ChristmasTree : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }

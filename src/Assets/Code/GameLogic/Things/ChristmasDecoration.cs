/*
 * Active thing tagged with its decoration shape: ball, star, bell or head star.
 */
using UnityEngine;

namespace Assets.Code.GameLogic.Things
{
    public class ChristmasDecoration : ActiveThing
    {
        public DecorType DecorationType;
        public enum DecorType
        {
            Ball,
            Star,
            Bell,
            HeadStar
        }
    }
}

using UnityEngine;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    /// <summary>
    /// Same AI but different model and stats
    /// </summary>
    public class Butterfly : Dory
    {
    }
}

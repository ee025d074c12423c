using UnityEngine.Networking;
using Assets.Code.GameLogic.Things.BaseClasses;
using Assets.Code.GameLogic.Things.Whales;
using Assets.Code.Things;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Babies
{
    public class BabyWhaleShark : BabyOrca
    {
    }
}

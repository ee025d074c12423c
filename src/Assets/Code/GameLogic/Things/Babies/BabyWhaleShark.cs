/*
 * Baby whale shark that takes every behaviour from BabyOrca unchanged.
 */
using UnityEngine.Networking;
using Assets.Code.Things;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Babies
{
    public class BabyWhaleShark : BabyOrca
    {
    }
}

/*
 * Declares a baby type with no behaviour of its own.
 */
using Assets.Code.Things.Foods;
using UnityEngine;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class MahiMahiBaby : Baby
    {
    }
}

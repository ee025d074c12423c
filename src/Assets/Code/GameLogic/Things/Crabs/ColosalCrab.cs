/*
 * Crab walk step: power is 0.8 times speed, 2.5 times more when mostly sideways; legs advance by
 * power, force uses half.
 */
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Crabs
{
    public class ColosalCrab : Crab
    {
        protected override void AddWalkForce()
        {
            float power = 0.8f * CurrentSpeed;
            if (Mathf.Abs(GoVector.x) > 0.9)
                power *= 2.5f;
            LegTime += power;
            rigidbody.AddRelativeForce(GoVector * power / 2, ForceMode.Acceleration);
        }
    }
}

/*
 * A predator that fights back: after damage, it hunts an attacker at most half its size with less
 * health, provided it holds over a third of max health and isn't idle.
 */
using Assets.Code.GameLogic.Things.Extensions;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Code.GameLogic.Things.SpecialFishes
{
    public class Nilin : Predator
    {
        public override void TakeDamage(float damage, LivingEntity Attacker, DamageType type)
        {
            base.TakeDamage(damage, Attacker, type);

            if (Attacker && Health > MaxHealth / 3f && state != State.Idle && Attacker.Scale <= Scale / 2 && Attacker.Health < Health)
            {
                StartHunting(Attacker);
            }
        }
    }
}

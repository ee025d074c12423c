/*
 * Fugu active: restarts the 10-second cooldown, casts the inflated state on the entity as a Fugu
 * and adds one to PassiveValue on every use.
 */
using Assets.Code.GameLogic.Things.SpecialFishes;

namespace Assets.Code.GameLogic.Things.Abilities.Extensions.Actives
{
    public class Inflate : Active
    {
        public override float Cooldown { get { return 10; } }

        public override void Activate(LivingEntity e)
        {
            base.Activate(e);
            Code.GameLogic.Things.SpecialFishes.Fugu f = e as Code.GameLogic.Things.SpecialFishes.Fugu;
            f.OnActiveCast();
            e.PassiveValue++;
        }
    }
}

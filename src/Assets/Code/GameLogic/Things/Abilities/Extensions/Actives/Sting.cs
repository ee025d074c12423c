/*
 * Megalograptus active: restarts the 10-second cooldown, then calls OnActiveCast on the entity
 * cast to Megalograptus.
 */
using Assets.Code.GameLogic.Things.SpecialFishes;

namespace Assets.Code.GameLogic.Things.Abilities.Extensions.Actives
{
    public class Sting : Active
    {
        public override float Cooldown { get { return 10; } }

        public override void Activate(LivingEntity e)
        {
            base.Activate(e);
            Assets.Code.GameLogic.Things.Megalograptus m = e as Megalograptus;
            m.OnActiveCast();
        }
    }
}

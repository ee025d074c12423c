/*
 * Turtle shell toggle that restarts a 10-second cooldown on every use and flips the turtle's
 * isHidden flag with matching animation blends; a non-turtle only gets the cooldown.
 */
using Assets.Code.GameLogic.Things.SpecialFishes;

namespace Assets.Code.GameLogic.Things.Abilities.Extensions.Actives
{
    public class TurtleHide : Active
    {
        public override float Cooldown { get { return 10; } }

        public override void Activate(LivingEntity e)
        {
            base.Activate(e);
            Turtle t = e as Turtle;

            if (t != null)
            {
                // Hiding zeroes the weights of the other animations, while unhiding only fades
                // Hide back to zero.
                if (!t.isHidden)
                {
                    t.isHidden = true;
                    t.Animation.Blend("Hide", 1);
                    t.Animation.Blend("Swim", 0);
                    t.Animation.Blend("Walk", 0);
                    t.Animation.Blend("Idle", 0);
                    t.Animation.Blend("OpenMouth", 0);
                }
                else
                {
                    t.isHidden = false;
                    t.Animation.Blend("Hide", 0);
                }
            }
        }
    }
}

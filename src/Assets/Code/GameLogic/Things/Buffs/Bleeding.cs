/*
 * Bleeding buff: each tick costs 10% of max health per second per stack, so max 100, stack 2 and
 * delta 0.5 costs 10 health.
 */
namespace Assets.Code.GameLogic.Things.Buffs
{
    public class Bleeding : ABuff
    {
        public override void Initialize(LivingEntity e)
        {
        }

        public override void Apply(LivingEntity e, int stack, float delta)
        {
            e.Health -= e.MaxHealth * 0.1f * delta * stack;
            // Scales energy regeneration by 0.5 divided by the stack, so stack 2 gives 0.25.
            e.EnergyRegeneration *= 0.5f / stack;
        }

        public override void Deinitialize(LivingEntity e)
        {
        }
    }
}

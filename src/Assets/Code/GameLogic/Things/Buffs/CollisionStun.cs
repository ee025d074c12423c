/*
 * Buff that stuns the entity while present and frees it on removal; it never stacks, so re-adding
 * only refreshes its timer.
 */
namespace Assets.Code.GameLogic.Things.Buffs
{
    public class CollisionStun : ABuff
    {
        public override void Initialize(LivingEntity e)
        {
            e.Stunned = true;
        }

        public override void Apply(LivingEntity e, int stack, float delta)
        {
        }

        public override void Deinitialize(LivingEntity e)
        {
            e.Stunned = false;
        }

        public override bool CanStack
        {
            get { return false; }
        }
    }
}

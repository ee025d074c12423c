using UnityEngine;

/// <summary>
/// Goliath predator that never eats sardines and only takes prey it can swallow whole. It also
/// fears predators larger than 0.7 scale and cross-fades its idle and swim animations itself.
/// </summary>
public class Goliath : Assets.Code.GameLogic.Things.SpecialFishes.Predator
{
    public Goliath()
    {
    }
    public override bool CanEatThisTing(Assets.Code.ActiveThing thing)
    {
        if (thing is Assets.Code.GameLogic.Things.Foods.Sardine)
            return false;
        return base.CanEatThisTing(thing) && CanBeSwallowedWhole(thing);
    }
    public override bool ShouldGetScared(Assets.Code.LivingEntity other)
    {
        return base.ShouldGetScared(other) || (other is Assets.Code.GameLogic.Things.SpecialFishes.Predator && other.Scale > 0.7f);
    }

    protected override void UpdateSwimAnim()
    {
        // Going idle fades in over 3 seconds, and starting to swim fades in over 1 second.
        if (!IsSwimming)
        {
            Animation.Blend("Idle", 1f, 3f);
            Animation.Blend("SwimForward", 0, 3f);
        }
        else
        {
            Animation.Blend("SwimForward", 1f, 1f);
            Animation.Blend("Idle", 0,1f);
        }
    }
}

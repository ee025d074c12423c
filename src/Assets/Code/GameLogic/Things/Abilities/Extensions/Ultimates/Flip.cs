/*
 * An ultimate that adds nothing to the base Ultimate behaviour.
 */
namespace Assets.Code.GameLogic.Things.Abilities.Extensions.Ultimates {
    public class Flip : Ultimate { }
}

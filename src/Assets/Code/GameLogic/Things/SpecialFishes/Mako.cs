/*
 * Declares a shark type with no behaviour of its own.
 */
namespace Assets.Code.GameLogic.Things.SpecialFishes
{
  public class Mako : Shark
  {}
}

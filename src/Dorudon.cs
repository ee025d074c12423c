/*
 * Dorudon is an Orca subclass that adds no members of its own.
 */
using Assets.Code.GameLogic.Things.SpecialFishes;

public class Dorudon : Orca
{
}

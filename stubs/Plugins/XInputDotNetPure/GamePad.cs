// Stands in for XInputDotNet's GamePad: no pad is ever connected, so vibration goes nowhere.
namespace XInputDotNetPure
{
    public enum PlayerIndex
    {
        One
    }

    public static class GamePad
    {
        public static void SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
        }
    }
}

namespace Assets.Code.GameLogic.UI.Settings
{
    public partial class Gameplay
    {
        public enum S
        {
        }
    }
}

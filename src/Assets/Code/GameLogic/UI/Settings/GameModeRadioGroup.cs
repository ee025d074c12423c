using Assets.Code.Generic;
using Assets.Code.Libaries.Generic;

namespace Assets.Code.GameLogic.UI.Settings {
    // The game mode radio group of the single player menu: its buttons are named after Gameplay.Mode.
    public class GameModeRadioGroup : RadioButtonGroup {

        protected override void Start() {
            base.Start();
            Selected = Buttons.Find(button => button.name == JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.GameMode.ToString());
            OnChange += (string s) =>
            {
                JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.GameMode = s.FromString<Gameplay.Mode>();
            };
        }
    }
}

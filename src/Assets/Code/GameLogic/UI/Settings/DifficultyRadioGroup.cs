/*
 * Keeps the difficulty radio group and Gameplay.Difficulty in step: buttons are matched by name to
 * the Difficult enum names, a choice is parsed back into the enum, and FixedUpdate reselects so
 * changes made elsewhere show.
 */
using Assets.Code.Generic;
using Assets.Code.Libaries.Generic;
using UnityEngine;

namespace Assets.Code.GameLogic.UI.Settings {
    public class DifficultyRadioGroup : RadioButtonGroup {

        protected override void Start() {
            base.Start();
            Selected = Buttons.Find(button => button.name == JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.Difficulty.ToString());
	        OnChange += (string s) =>
	        {
		        JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.Difficulty = s.FromString<Gameplay.Difficult>();
	        };
        }

        void FixedUpdate()
        {
            // When no button carries the current difficulty's name, Find yields null.
            Selected = Buttons.Find(button => button.name == JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.Difficulty.ToString());
        }
    }
}

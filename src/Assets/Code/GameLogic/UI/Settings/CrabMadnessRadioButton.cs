/*
 * Radio button for crab madness mode, registered in Awake with the RadioButtonGroup on its parent,
 * which must carry one. A click sets difficulty to Normal, moves the scene to "Alpha map" unless
 * "Alpha map" or "Great map" is already chosen, and selects this button. While the mode is
 * Crab_madness, Update hands the selection to AlternativeButton whenever difficulty is Easy or the
 * scene is neither of those maps.
 */
using Assets.Code.Generic;
using Assets.Code.Libaries.Generic;
using Assets.Code.GameLogic.UI.Extensions;
using UnityEngine;

namespace Assets.Code.GameLogic.UI.Settings {
    public class CrabMadnessRadioButton : RadioButton {

        public RadioButton AlternativeButton;
        private RadioButtonGroup Group;

		/// <summary>
		/// Checked shows by scaling the _on object to full size; UnCheck shrinks it to zero.
		/// </summary>
		public override void Check() {
            _on.transform.localScale = Vector3.one;
        }
        
        public override void UnCheck() {
            _on.transform.localScale = Vector3.zero;
        }

        void Update()
        {
           if (JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.GameMode == Gameplay.Mode.Crab_madness)
            {
                // Runs every frame, so the group is sent to AlternativeButton on each frame the
                // conditions hold.
                if (JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.Difficulty == Gameplay.Difficult.Easy || (NewGameClick.SinglePlayerScenename != "Alpha map" && NewGameClick.SinglePlayerScenename != "Great map"))
                {
                    Group.ClickedOn(AlternativeButton);
                }
            }
        }

        void Awake() {
            Group = transform.parent.GetComponent<RadioButtonGroup>();
            Group.Buttons.Add(this);
            UnCheck();
            GetComponent<tk2dUIItem>().OnClick += () => {
                JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.Difficulty = Gameplay.Difficult.Normal;
                if (NewGameClick.SinglePlayerScenename != "Alpha map" && NewGameClick.SinglePlayerScenename != "Great map") {
                    NewGameClick.SinglePlayerScenename = "Alpha map";
                }
                if (JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.Difficulty >= Gameplay.Difficult.Normal)
				{
                    if (NewGameClick.SinglePlayerScenename == "Alpha map" || NewGameClick.SinglePlayerScenename == "Great map") {
                        Group.ClickedOn(this);
                    }
                }
            };
        }
    }
}

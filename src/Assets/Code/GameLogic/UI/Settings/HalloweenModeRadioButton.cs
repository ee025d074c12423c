/*
 * Radio button for Halloween mode, registered in Awake with the RadioButtonGroup on its parent. A
 * click starts the "Halloween" music, sets difficulty to Hard and the scene to "Beta
 * map-halloween", then selects this button. While the mode is Halloween, Update hands the
 * selection to AlternativeButton on every frame where difficulty is not Hard or another scene is
 * chosen, tying the mode to that difficulty and map.
 */
using Assets.Code.Generic;
using Assets.Code.GameLogic.UI.Extensions;
using Assets.Code.Libaries.Generic;
using UnityEngine;

namespace Assets.Code.GameLogic.UI.Settings {
    public class HalloweenModeRadioButton : RadioButton {

        public RadioButton AlternativeButton;
        private RadioButtonGroup Group;
        /// <summary>
        /// Checked shows by scaling the _on object to full size; unchecked scales it to zero.
        /// </summary>
        public override void Check() {
            _on.transform.localScale = Vector3.one;
        }
        
        public override void UnCheck() {
            _on.transform.localScale = Vector3.zero;
        }

        void Update()
        {
           if (JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.GameMode == Gameplay.Mode.Halloween)
            {
                if (JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.Difficulty != Gameplay.Difficult.Hard || NewGameClick.SinglePlayerScenename != "Beta map-halloween")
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
                Monosingleton<Assets.Code.GameLogic.Audio.Audiomanager>.Instance.Music.Play("Halloween", 4f, true);
                JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.Difficulty = Gameplay.Difficult.Hard;
                NewGameClick.SinglePlayerScenename = "Beta map-halloween";
                if (JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.Difficulty == Gameplay.Difficult.Hard && NewGameClick.SinglePlayerScenename == "Beta map-halloween") {
                    Group.ClickedOn(this);
                }
            };
        }
    }
}

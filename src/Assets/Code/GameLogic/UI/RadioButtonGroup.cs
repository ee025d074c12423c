using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.GameLogic.UI
{
    public class RadioButtonGroup : MonoBehaviour
    {
        public List<RadioButton> Buttons = new List<RadioButton>();
        public Action<string> OnChange;

        private RadioButton _selected;

        public RadioButton Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                foreach (RadioButton button in Buttons)
                {
                    if (button == value)
                    {
                        button.Check();
                    }
                    else
                    {
                        button.UnCheck();
                    }
                }
            }
        }

        protected virtual void Start()
        {
            Selected = _selected;
        }

        public void ClickedOn(RadioButton button)
        {
            bool changed = button != _selected;
            Selected = button;
            if (changed && button != null && OnChange != null)
            {
                OnChange(button.name);
            }
        }
    }
}

/*
 * Rebinds one Controls.Setting key. A click puts the button in listening mode, tracked by the
 * static _inselect so only one button listens at a time; Update then takes the first key found
 * down, stores it through Value and restores the label.
 */
using Assets.Code.Generic;
using Assets.Code.UI.Settings;
using UnityEngine;

namespace Assets.Code.GameLogic.UI.Settings
{
	public class ControlKeySelectButton : MonoBehaviour
	{
		/// <summary>
		/// The button currently waiting for a key, shared by all instances; null when none waits.
		/// </summary>
		private static ControlKeySelectButton _inselect;

		[SerializeField]
		private Controls.Setting _setting;

		public tk2dTextMesh Label;
		private tk2dUIItem Item;
		private Coroutine _current;

		public int Value {
			get { return Monosingleton<Controls>.Instance.Get(_setting); }
			set { Monosingleton<Controls>.Instance.Set(_setting, (KeyCode) value); }
		}

		private void OnEnable()
		{
			Deselect();
			GetComponent<tk2dUIItem>().OnClick += Click;
		}

		private void OnDisable()
		{
			GetComponent<tk2dUIItem>().OnClick -= Click;
		}

		private void Click()
		{
			// A button already waiting gets its label back before this one takes over.
			if (_inselect != null)
			{
				_inselect.Deselect();
			}

			if (_inselect != this)
			{
				Select();
			}
		}

		private void Update()
		{
			if (_inselect != this)
				return;
			// Keys are checked in KeyCode enum order, so if several go down in one frame the first
			// in that order is stored.
			foreach (KeyCode key in System.Enum.GetValues(typeof(KeyCode)))
			{
				if (Input.GetKeyDown(key))
				{
					Value = (int)key;
					_inselect = null;
					Deselect();
					break;
				}
			}
		}

		private void Select()
		{
			_inselect = this;
			Label.text = "*press key*";
		}

		/// <summary>
		/// A few keys get readable names; any other shows its KeyCode name.
		/// </summary>
		private void Deselect()
		{
			if (Value == (int)KeyCode.Mouse0)
				Label.text = "Left Mouse Button";
			else if (Value == (int)KeyCode.Mouse1)
				Label.text = "Right Mouse Button";
			else if (Value == (int)KeyCode.Mouse2)
				Label.text = "Middle Mouse Button";
			else if (Value == (int)KeyCode.LeftShift)
				Label.text = "Left Shift";
			else if (Value == (int)KeyCode.RightShift)
				Label.text = "Right Shift";
			else if (Value == (int)KeyCode.Escape)
				Label.text = "Esc";
			else
				Label.text = string.Empty + (KeyCode)Value;
		}
	}
}

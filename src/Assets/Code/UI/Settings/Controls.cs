/*
 * Singleton holding key bindings and two control values, each persisted to PlayerPrefs. Bindings
 * are read lazily: Get loads "Controls/<setting>" with a built-in default the first time and
 * caches it in _data, while Set updates the cache and saves at once. MouseIntensity and
 * CameraDynamics save on every assignment, including the load in Awake.
 */
using Assets.Code.Generic;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.UI.Settings {
    public class Controls : Monosingleton<Controls> {

        public enum Setting {
            Forward,
            Backward,
            Sprint,
            Action0,
            Action1,
            Action2,
            Action3,
            Menu
        }

        private float _mouseIntensity;
        private float _cameraDynamics;
        private Dictionary<Setting, KeyCode> _data = new Dictionary<Setting, KeyCode>();

        protected override void Awake() {
            base.Awake();
			// Unsaved defaults: mouse intensity 0.5, camera dynamics 0.
			MouseIntensity = PlayerPrefs.GetFloat("Controls/MouseIntensity", 0.5f);
			CameraDynamics = PlayerPrefs.GetFloat("Controls/CameraDynamics", .0f);
		}

        /// <summary>
        /// Each of the eight Setting values has a case; the logged fallback to Escape is reached
        /// only by a value outside the enum.
        /// </summary>
        private KeyCode DefaultFor(Setting value) {
            switch (value) {
                case Setting.Forward:
                    return KeyCode.W;
                case Setting.Backward:
                    return KeyCode.S;
                case Setting.Sprint:
                    return KeyCode.LeftShift;
                case Setting.Action0:
                    return KeyCode.Mouse1;
                case Setting.Action1:
                    return KeyCode.Mouse0;
                case Setting.Action2:
                    return KeyCode.Mouse2;
				case Setting.Action3:
					return KeyCode.Mouse3;
                case Setting.Menu:
                    return KeyCode.Tab;
                default:
                    Debug.LogError("missing setting default for: " + value);
                    return KeyCode.Escape;
            }
        }

		public float MouseIntensity {
			get { return _mouseIntensity; }
			set {
				_mouseIntensity = value;
				PlayerPrefs.SetFloat("Controls/MouseIntensity", _mouseIntensity);
				PlayerPrefs.Save();
			}
		}

		public float CameraDynamics {
			get { return _cameraDynamics; }
			set {
				_cameraDynamics = value;
				PlayerPrefs.SetFloat("Controls/CameraDynamics", _cameraDynamics);
				PlayerPrefs.Save();
			}
		}

        public int Get(Setting s) {
            if (!_data.ContainsKey(s)) {
                // The stored int or the default is cast to KeyCode and cached, so later calls skip
                // PlayerPrefs.
                _data.Add(s, (KeyCode) PlayerPrefs.GetInt("Controls/" + s, (int) DefaultFor(s)));
            }
            return (int) _data[s];
        }

        public void Set(Setting s, KeyCode value) {
            _data[s] = value;
            // Saved immediately, so each rebind is kept even if the game quits right after.
            PlayerPrefs.SetInt("Controls/" + s, (int) _data[s]);
            PlayerPrefs.Save();
        }
    }
}

/*
 * Static store of graphics options, each Setting kept as a float in _data where above 0.5 means
 * on. The static constructor loads quality, fog and LOD distance and every Setting from
 * PlayerPrefs keys under "Graphics/", then applies the saved ragdoll and vsync choices. Set writes
 * the value, saves all settings and raises OnChange; Set and the handlers apply effects such as
 * the physics step and vsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Code.GameLogic.UI.Settings {
    public static class Graphics {

        public enum Setting {
            OCCULUSION,
            OBSCURANCE,
            BLOOM,
            SUNSHAFTS,
            DEPTH_BLUR,
            DISPLAY_FPS,
            FULLSCREEN,
            INVERT_Y,
	        GLOBAL_ILLUMINATION,
            ATTACK_INDICATOR,
			RAGDOLLS,
			VSYNC
        }

        public static event Action<Setting, float> OnChange;
        public static event Action<int> OnQualityChange;

        private static Dictionary<Setting, float> _data;

	    static Graphics()
	    {
		    // Quality is assigned before _data exists, which works because OnQualityChange has no
		    // handler yet; the handler added below reads _data.
		    Quality = PlayerPrefs.GetInt("Graphics/QualityLevel", 3);
			_fogDistance = PlayerPrefs.GetFloat("Graphics/FogDistance", .5f);
			_lodDistance = PlayerPrefs.GetFloat("Graphics/LODDistance", 1f);

			_data = new Dictionary<Setting, float>();
			foreach (var i in Enum.GetValues(typeof(Setting)).Cast<Setting>()) {
				// A setting never saved reads 0, meaning off.
				_data.Add(i, PlayerPrefs.GetFloat("Graphics/" + i));
			}
			// Reapplying the saved value sets the physics step.
			Set(Setting.RAGDOLLS, Get(Setting.RAGDOLLS));
			
			OnChange += (setting, f) =>
			{
				if (setting == Setting.VSYNC) {
					QualitySettings.vSyncCount = f > .5f? 1 : 0;
				}
			};
		    OnQualityChange += i =>
		    {
			    // The Quality setter zeroes vSyncCount, so the saved VSYNC choice is applied again
			    // after each quality change.
			    Set(Setting.VSYNC, Get(Setting.VSYNC));
		    };
		    // Runs after the OnChange handler is attached, so the saved vsync choice takes effect
		    // at startup.
		    Set(Setting.VSYNC, Get(Setting.VSYNC));
	    }

        public static float Get(Setting s) {
		    return _data[s];
		}

		public static void Set(Setting s, float value) {
			_data[s] = value;
			SaveSettings();
            if (OnChange != null) {
                OnChange(s, value);
            }
			// Ragdolls on give a 0.02 s fixed step (50 per second), off 0.05 s (20 per second).
			if(s == Setting.RAGDOLLS) {
				if(value > .5f) {
					Time.fixedDeltaTime = 0.02f;
				} else {
					Time.fixedDeltaTime = 0.05f;
				}
			}
		}

		private static int _quality;

	    public static int Quality {
		    get { return _quality;}
		    set
		    {
				_quality = value;
				QualitySettings.vSyncCount = 0;
				QualitySettings.SetQualityLevel(_quality);
				if(OnQualityChange != null) {
					OnQualityChange(_quality);
				}
				PlayerPrefs.SetInt("Graphics/QualityLevel", _quality);
				PlayerPrefs.Save();
				// Quality 3 gives a shader LOD limit of 300.
				Shader.globalMaximumLOD = 150 + _quality*50;
		    }
	    }

	    private static int _resolution;

	    public static int Resolution {
		    get { return _resolution; }
		    set {
			    var resolutions = Screen.resolutions;
			    _resolution = value;
			    // An index past the end of Screen.resolutions falls back to 0.
			    if (value >= resolutions.Length) {
				    _resolution = 0;
			    }
		    }
	    }

	    public static void ApplyVideo() {
		    var resolutions = Screen.resolutions;
		    Screen.SetResolution(resolutions[_resolution].width, resolutions[_resolution].height, false, resolutions[_resolution].refreshRate);
		    // Resolution is applied windowed first; fullscreen then follows the FULLSCREEN
		    // setting.
		    Screen.fullScreen = Get(Setting.FULLSCREEN) > 0.5f;
	    }

		private static float _fogDistance;

	    public static float FogDistance {
		    get { return _fogDistance; }
		    set { _fogDistance = Mathf.Clamp01(value); PlayerPrefs.SetFloat("Graphics/FogDistance", value); }
	    }
		
		private static float _lodDistance;
		
		public static float LODDistance {
			get { return _lodDistance; }
			set { _lodDistance = Mathf.Clamp01(value); PlayerPrefs.SetFloat("Graphics/LODDistance", value); }
		}

	    public static void SaveSettings() {
		    foreach (var i in Enum.GetValues(typeof(Setting)).Cast<Setting>()) {
			    PlayerPrefs.SetFloat("Graphics/" + i, _data[i]);
		    }
		    PlayerPrefs.SetInt("Graphics/QualityLevel", _quality);
		    PlayerPrefs.Save();
	    }
    }
}

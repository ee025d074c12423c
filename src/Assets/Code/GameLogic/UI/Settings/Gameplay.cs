using System;
using Assets.Code.Generic;
using Assets.Code.Libaries.Generic;
using UnityEngine;

namespace Assets.Code.GameLogic.UI.Settings {
    public partial class Gameplay : JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F> {

        public event Action<bool> OnControllerChange;

	    public enum Difficult
	    {
		    /// <summary>
		    /// Saved as ints; an unset PlayerPrefs key reads 0, which is Easy.
		    /// </summary>
		    Easy = 0, Normal = 5, Hard = 7, Harmonic = -1, Miserable = 10
	    }

        public enum Mode {
            ALL = 0,
            Deathmatch = 1,
            Crab_madness = 2,
            Halloween = 3,
            Survival = 4,
            /// <summary>
            /// Normal and all alias ALL, value 0, which is also what an unset GameMode key loads
            /// as.
            /// </summary>
            Normal = ALL,
            all = ALL
        }

        public enum B {
            EnableCurrency, EnableReproduction, StartFromTiny, EnableEggs
        }

        public enum I {
            MaxLevel
        }

	    public enum F
	    {
		    StartScale
	    }

		private Difficult _difficulty;

	    public Difficult Difficulty {
		    get { return _difficulty; }
		    set { 
				_difficulty = value; 
				Diff = value;
				PlayerPrefs.SetInt("Difficulty", (int) value);
		    }
	    }

	    public bool ControllerOn;

	    private Mode _gameMode;

	    public Mode GameMode {
		    get { return _gameMode; }
		    set { _gameMode = value; 
				GM = value;
                ReloadGameMode();
                PlayerPrefs.SetInt("GameMode", (int) value);
            }
	    }

		public float DynamicDifficulty {get;set;}

		public static Mode GM;
		public static Difficult Diff;

	    protected override void Start() {
		    base.Start();

			// Loading goes through the setters, so both values are written back to PlayerPrefs and
			// GameMode reruns ReloadGameMode.
			Difficulty = (Difficult) PlayerPrefs.GetInt("Difficulty");
			GameMode = (Mode) PlayerPrefs.GetInt("GameMode");
			// The first child is the object Update shows while a controller is in use; it starts
			// hidden.
			if(transform.GetChild(0) != null) {
				transform.GetChild(0).gameObject.SetActive(false);
			}
	    }

	    void Update() {
		    if (!ControllerOn) {
				// Any of joystick buttons 0 to 8 turns controller mode on.
				for (int i = 0; i < 9; i++) {
					if (Input.GetKey("joystick button " + i)) {
						ControllerOn = true;
						if (OnControllerChange != null) {
							OnControllerChange(ControllerOn);
						}
						transform.GetChild(0).gameObject.SetActive(true);
						break;
					}
				}
		    } else {
			    // Space, Return, Escape, Backspace, W, S or any of the three mouse buttons turn it
			    // back off.
			    if (Input.GetKey(KeyCode.Space) || Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.Escape) || Input.GetKey(KeyCode.Backspace)
				    || Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.S)
				    || Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2)) {
						ControllerOn = false;
					    if (OnControllerChange != null) {
						    OnControllerChange(ControllerOn);
					    }
						transform.GetChild(0).gameObject.SetActive(false);
				    }
		    }
	    }

        protected override void SetDefaults() {
            base.SetDefaults();
            ReloadGameMode();
			// Set after ReloadGameMode, so this 10 holds until ReloadGameMode runs again and sets
			// 5000.
			this[I.MaxLevel] = 10;
        }

        /// <summary>
        /// Base values first, then overrides: Deathmatch raises MaxLevel to 10000; Survival uses
        /// 999999, turns currency off and turns reproduction, tiny start and eggs on. Other modes
        /// keep the base.
        /// </summary>
        public void ReloadGameMode() {
            this[I.MaxLevel] = 5000;
            this[B.EnableCurrency] = true;
            this[B.EnableReproduction] = false;
			this[B.StartFromTiny] = false;
            this[B.EnableEggs] = false;
			this[F.StartScale] = 0.3f;

            switch (GameMode) {
                case Mode.Deathmatch:
                    this[I.MaxLevel] = 10000;
		            break;
                case Mode.Survival:
		            this[I.MaxLevel] = 999999;
		            this[B.EnableCurrency] = false;
		            this[B.EnableReproduction] = true;
					this[B.StartFromTiny] = true;
		            this[B.EnableEggs] = true;
		            break;
            }
        }
    }
}

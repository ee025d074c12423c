/*
 * Shows and edits one creature's spawn entry (minimum, maximum, price and the player/bot flags) in
 * CustomNetworkManager.Instance.ChangedServerSettings.FishSpawnsEnabled, keyed by the entity's
 * name. Assigning Entity adds a default entry when none exists and redraws the labels. Start hooks
 * six hold-to-repeat buttons to one shared press state, and Update repeats the held button's step
 * at a rising rate, calling UpdateLabels after each step to clamp and redraw. Entity must be
 * assigned before Start, which looks the entry up by _entity.name.
 */
using System;
using Assets.Code.GameLogic;
using Assets.Code.GameLogic.Things.Crabs;
using Assets.Code.GameLogic.UI.Server;
using Assets.Code.Things.SpecialFishes;
using Assets.Code.Networking.NetworkMessages;
using UnityEngine;
using Random = System.Random;

namespace Assets.Code.GameLogic.UI
{
	public class ServerSettingsCreatureListItem : MonoBehaviour
	{
		public tk2dTextMesh Name;
		public tk2dTextMesh MinCount;
		public tk2dTextMesh MaxCount;
		public tk2dTextMesh Price;
		public AllowedToSpawnToggleButton AllowPlayers;
		public AllowedToSpawnToggleButton AllowBots;

		//buttons
		public tk2dUIItem MinMinus;
		public tk2dUIItem MinPlus;
		public tk2dUIItem MaxMinus;
		public tk2dUIItem MaxPlus;
		public tk2dUIItem PriceMinus;
		public tk2dUIItem PricePlus;
		/// <summary>
		/// Step rate while a button is held; grows by three per second of holding.
		/// </summary>
		private float Intensity = 0f;
		private bool isPressed = false;
		/// <summary>
		/// Pending steps; one step is applied per whole unit above one. Starting at 1 makes the
		/// first frame of a press step at once.
		/// </summary>
		private float TimeDown = 1f;
		/// <summary>
		/// Shared by all six buttons, so the latest OnDown decides which value a held press
		/// changes.
		/// </summary>
		private pressButtonType currentPressButtonType;

		private LivingEntity _entity;

		public LivingEntity Entity {
			get {return _entity;}
			set {
				_entity = value;
				UpdateLabels();
			}
		}

		/// <summary>
		/// Throws when no entity is set. A new entry lets bots spawn only Crab and Blue, and
		/// players any playable entity or Crab but no Turtle; it starts at minimum 0, maximum
		/// rarity and price Cost.
		/// </summary>
		private void UpdateLabels() {
			if(_entity == null) {
				throw new Exception("Null entity");
			}
			if(!CustomNetworkManager.Instance.ChangedServerSettings.FishSpawnsEnabled.ContainsKey(_entity.name)) {
				CustomNetworkManager.Instance.ChangedServerSettings.FishSpawnsEnabled.Add(_entity.name, new ServerSettingsMessage.FishSetting {
					AllowBotSpawn = _entity is Crab || _entity is Blue,
					AllowPlayerSpawn = (_entity.IsPlayable || _entity is Crab) && !(_entity is Things.Turtle), 
					MinCount = (int)(_entity.rarity * .0f),
					MaxCount = _entity.rarity,
					Price = _entity.Cost});
			}
			var setting = CustomNetworkManager.Instance.ChangedServerSettings.FishSpawnsEnabled[_entity.name];
			// Minimum is kept within 0..maximum, then maximum within minimum (plus one when
			// players may spawn)..200; min 5, max 3 with player spawn gives min 3, max 4.
			setting.MinCount = Mathf.Clamp(setting.MinCount, 0, setting.MaxCount);
			setting.MaxCount = Mathf.Clamp(setting.MaxCount, setting.MinCount + (setting.AllowPlayerSpawn?1:0), 200);
			setting.Price = Mathf.Clamp(setting.Price, 0, 65535);
			Name.text = _entity.name;
			AllowPlayers.ChangeSprite(_entity.name);
			AllowBots.ChangeSprite(_entity.name);
			Price.text = setting.Price.ToString();
			MaxCount.text = setting.MaxCount.ToString();
			// Without bot spawn the minimum shows as "/".
			MinCount.text = setting.AllowBotSpawn?setting.MinCount.ToString():"/";
		}

		void Update()
		{
			if(isPressed) {
				var setting = CustomNetworkManager.Instance.ChangedServerSettings.FishSpawnsEnabled[_entity.name];
				// At 60 frames per second the rate rises 0.05 a frame: the first frame steps once
				// (TimeDown 1.05), and after about a second several steps land per frame.
				Intensity += Time.deltaTime*3f;
				TimeDown += Intensity;
				while(TimeDown > 1) {
					TimeDown--;
					switch(currentPressButtonType) {
						case pressButtonType.minMinus:
							setting.MinCount--;
						break;
						case pressButtonType.minPlus:
							setting.MinCount++;
						break;
						case pressButtonType.maxMinus:
							setting.MaxCount--;
						break;
						case pressButtonType.maxPlus:
							setting.MaxCount++;
						break;
						case pressButtonType.priceMinus:
							setting.Price--;
						break;
						case pressButtonType.pricePlus:
							setting.Price++;
						break;
					}
					// Clamping after every single step keeps a held button from pushing a value
					// past its limits.
					UpdateLabels();
				}
			} else {
				// Releasing resets the rate, so the next press starts slow again.
				Intensity = 0f;
				TimeDown = 1f;
			}
		}

	    void Start()
	    {
			// Toggling bot spawn changes how MinCount is shown, so labels are redrawn on release.
			AllowBots.GetComponent<tk2dUIItem>().OnRelease += UpdateLabels;
			var setting = CustomNetworkManager.Instance.ChangedServerSettings.FishSpawnsEnabled[_entity.name];
			MinMinus.OnRelease += () => { isPressed = false; };
			MinMinus.OnDown += () => { 
				isPressed = true; 
				currentPressButtonType = pressButtonType.minMinus;
			};

			MinPlus.OnRelease += () => { isPressed = false; };
			MinPlus.OnDown += () => { 
				isPressed = true; 
				currentPressButtonType = pressButtonType.minPlus;
			};

			MaxMinus.OnRelease += () => { isPressed = false; };
			MaxMinus.OnDown += () => { 
				isPressed = true; 
				currentPressButtonType = pressButtonType.maxMinus;
			};

			MaxPlus.OnRelease += () => { isPressed = false; };
			MaxPlus.OnDown += () => { 
				isPressed = true; 
				currentPressButtonType = pressButtonType.maxPlus;
			};

			PriceMinus.OnRelease += () => { isPressed = false; };
			PriceMinus.OnDown += () => { 
				isPressed = true; 
				currentPressButtonType = pressButtonType.priceMinus;
			};

			PricePlus.OnRelease += () => { isPressed = false; };
			PricePlus.OnDown += () => { 
				isPressed = true; 
				currentPressButtonType = pressButtonType.pricePlus;
			};
	    }

		private enum pressButtonType {
			minMinus,
			minPlus,
			maxMinus,
			maxPlus,
			priceMinus,
			pricePlus
		}
	}
}

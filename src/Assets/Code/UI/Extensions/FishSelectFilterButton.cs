/*
 * Builds and runs a creature-selection screen: a sideways carousel of buttons, one per selectable
 * creature prefab, plus a stats panel and a spinning preview model for the selected one. OnClick
 * rebuilds the carousel from prefabs loaded from Resources and filters them through the map's
 * active spawns and CanBeSelected. Update moves the buttons toward positions derived from
 * Selected. OnClicked changes Selected and the skin arrows change SelectedSkin, and both then call
 * RefreshDetails, which fills the texts, lock state and preview under ModelRoot. SPAWN reads the
 * same Buttons, Selected and SelectedSkin state. Locks come from achievement requirements and, in
 * Survival, from per-map star values.
 */
using System;
using Assets.Code.GameLogic.Things.Extensions;
using System.Collections.Generic;
using Assets.Code.GameLogic.Things;
using Code.Game.Code.Royale;
using DarkTonic.MasterAudio;
using FIMSpace.FTail;
using UnityEngine;
using Assets.Code.Maps;
using System.Linq;
using Assets.Code.Generic;
using Assets.Code.GameLogic.UI.Server;
using Code.Core.Client.UI.Scripts;
using Assets.Code.GameLogic.UI;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Libaries.Generic;
using UnityEngine.SceneManagement;
using Assets.Code.GameLogic.Audio;
using Assets.Code.GameLogic.Things.Crabs;
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.Things;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace Assets.Code.UI.Extensions
{
	public class FishSelectFilterButton: MonoBehaviour {

		/// <summary>
		/// Template button. Every carousel entry is cloned from it, it stays a child of the same
		/// parent, and its layer is copied onto every preview model.
		/// </summary>
		[SerializeField]
		private FishSelectButton exampleButton;
		/// <summary>
		/// Carousel entries in display order. A list index is what Selected refers to. Stays null
		/// until OnClick first runs, and Update skips its work while it is null.
		/// </summary>
		private List<FishSelectButton> Buttons;

		public Transform parentSlider;
		public Transform ModelRoot;
		public tk2dTextMesh Price;
		public tk2dTextMesh HP;
		public tk2dTextMesh DMG;
		public tk2dTextMesh BITE_SPEED;
		public tk2dTextMesh SPEED;
		public tk2dTextMesh MAX_SPEED;
		public tk2dTextMesh TURN_SPEED;
		public tk2dTextMesh STEERING;
		public tk2dTextMesh DRAG;
		public tk2dTextMesh WEIGHT;
		public tk2dTextMesh SKIN;
		public tk2dTextMesh JAWS;
		public tk2dTextMesh DEPTH;
		public tk2dTextMesh TEMP;
		public tk2dTextMesh GROUP;
		public tk2dTextMesh ROAM;
		public tk2dTextMesh REPRODUC;
		/// <summary>
		/// Horizontal spacing between neighbouring buttons. Used for the first placement in OnClick
		/// and for every Update target, so entry i sits at STEP * (i - Selected).
		/// </summary>
		private Vector3 STEP = new Vector3(5f, 0f, 0f);
		private Vector3 OriginalSliderPos;
		public int Selected;
		/// <summary>
		/// Index into the selected creature's Skins list, where -1 means the base prefab itself.
		/// RefreshDetails wraps it: with 3 skins, Next from 2 gives 3, which is at or past Count
		/// and resets to -1.
		/// </summary>
		private int SelectedSkin = -1;
		public tk2dSprite CurrencySprite;
		public Questionmark Passive;
		public Questionmark Active;
		public Questionmark Ultimate;
		public Questionmark Damage;
		public Questionmark Defence;
		public Icon PassiveI;
		public Icon ActiveI;
		public Icon UltimateI;
		public Icon DamageI;
		public Icon DefenceI;
		static Material _lockedMaterial;

		/// <summary>
		/// Material put on every renderer of a locked creature's model. It is loaded from Resources
		/// on the first get and then cached in the static field, so all instances share it.
		/// </summary>
		static Material LockedMaterial
		{
			get
			{
				if (_lockedMaterial == null)
				{
					_lockedMaterial = Resources.Load<Material>("Materials/Locked");
				}

				return _lockedMaterial;
			}
			set { _lockedMaterial = value; }
		}

		public tk2dTextMesh PlayButton;
		public tk2dTextMesh LockedText;
		public GameObject LockedAnchor;
		public GameObject UnlockedAnchor;

		public tk2dUIItem NextSkin;
		public tk2dUIItem PreviousSkin;

		[SerializeField] private AllowedToSpawnToggleButton AllowBotSpawn;
		[SerializeField] private AllowedToSpawnToggleButton AllowPlayerSpawn; 

		/// <summary>
		/// Tail driver of the current preview model. RefreshDetails assigns it only for a Fish
		/// whose model has no "Idle" clip, and Update then advances its progress by unscaled time.
		/// </summary>
		private AutoTailSwim tail;

		public GameObject SurvivalButtonLock;

		private void Start() {
			OriginalSliderPos = parentSlider.transform.localPosition;

			// Each skin arrow moves SelectedSkin and the static Dolphin.WorldwideRace counter by
			// one in the same direction, then redraws. RefreshDetails brings SelectedSkin back
			// into range.
			NextSkin.OnClick += (() => {
				Dolphin.WorldwideRace++;
				SelectedSkin++;
				RefreshDetails();
			});

			PreviousSkin.OnClick += () => {
				Dolphin.WorldwideRace--;
				SelectedSkin--;
				RefreshDetails();
			};
		}

		/// <summary>
		/// Rebuilds the whole carousel. It deletes the old clones, loads every LivingEntity prefab,
		/// keeps those that can be picked, then clones the template per creature with a posed
		/// preview model and lock state.
		/// </summary>
		private void OnClick()
		{
			// Deletes every sibling except the template. Destroy only takes effect at the end of
			// the frame, so childCount and the indices do not change while this loop runs.
			for (int index = 0; index < exampleButton.transform.parent.childCount; index++)
			{
				GameObject g = exampleButton.transform.parent.GetChild(index).gameObject;
				if (g != exampleButton.gameObject)
				{
					Destroy(g);
				}
			}
			// The template is turned on so that its clones start active. It is turned off again
			// once the loop is done, so the template itself never shows.
			exampleButton.gameObject.SetActive(true);
			Vector3 localPos = Vector3.zero;
			List<LivingEntity> Options = new List<LivingEntity>();
			Options.AddRange (Resources.LoadAll<LivingEntity> ("NPCS"));
			// The order decides where each creature sits in the carousel. Outside Survival it is
			// cheapest first, and in Survival it is smallest MinSize first.
			if (Gameplay.Instance.GameMode != Gameplay.Mode.Survival)
			{
				Options.Sort(delegate(LivingEntity fish, LivingEntity fish1) {
					return fish.Cost.CompareTo(fish1.Cost);
				});
			}
			if (Gameplay.Instance.GameMode == Gameplay.Mode.Survival)
			{
				Options.Sort(delegate(LivingEntity fish, LivingEntity fish1) {
					return fish.MinSize.CompareTo(fish1.MinSize);
				});
			}

			Buttons = new List<FishSelectButton> ();
			foreach (LivingEntity fish in Options) {
				try {
					// A creature gets a button only if the current map has spawns for it and
					// CanBeSelected accepts it for the current game mode.
					if (Map.Instance.ActiveSpawns.ContainsKey (fish) && CanBeSelected (fish)) {
						FishSelectButton clone = Instantiate (exampleButton.gameObject).GetComponent<FishSelectButton> ();
						clone.transform.parent = exampleButton.transform.parent;
						clone.transform.localPosition = exampleButton.transform.localPosition + localPos;
						clone.transform.localScale = Vector3.one;
						clone.Filter = this;

						// Each clone starts one STEP further right than the one before. Update
						// then moves them toward their positions relative to Selected.
						localPos += STEP;
						clone.ThisLivingEntity = fish;
						RequiresAchievement[] requirement = fish.GetComponents<RequiresAchievement>();
						bool unlocked = true;
						// Survival star locks depend on the scene name. Each map splits creatures
						// into three tiers by MinSize or by Cost, and the ifs are not exclusive,
						// so a later match wins. For example, MinSize 0.59 on the river map passes
						// the first two tests and ends up tied to River_1.
						if(Gameplay.GM == Gameplay.Mode.Survival)
						{
							if(SceneManager.GetActiveScene().name.Equals("river map", StringComparison.CurrentCultureIgnoreCase))
							{
								if(fish.MinSize <= 0.59f)
								{
									unlocked = SurvivalStar.GetStarValue(SurvivalStar.StarType.River_0) > 0;

								}
								if(fish.MinSize >= 0.59f && fish.MinSize <= 0.84f)
								{
									unlocked = SurvivalStar.GetStarValue(SurvivalStar.StarType.River_1) > 0;
								}
								if(fish.MinSize >= 0.84f)
								{
									unlocked = SurvivalStar.GetStarValue(SurvivalStar.StarType.River_2) > 0;
								}
							}
							if(SceneManager.GetActiveScene().name.Equals("beta map", StringComparison.CurrentCultureIgnoreCase))
							{
								if(fish.Cost <= 6)
								{
									unlocked = SurvivalStar.GetStarValue(SurvivalStar.StarType.Swamp_0) > 0;
								}
								if(fish.Cost >= 7 && fish.Cost <= 25)
								{
									unlocked = SurvivalStar.GetStarValue(SurvivalStar.StarType.Swamp_1) > 0;
								}
								if(fish.Cost >= 26)
								{
									unlocked = SurvivalStar.GetStarValue(SurvivalStar.StarType.Swamp_2) > 0;
								}
							}
							if(SceneManager.GetActiveScene().name.Equals("Coralreef map", StringComparison.CurrentCultureIgnoreCase))
							{
								if(fish.MinSize <= 0.5f)
								{
									unlocked = SurvivalStar.GetStarValue(SurvivalStar.StarType.Ocean_0) > 0;
								}
								if(fish.MinSize >= 0.51f && fish.MinSize <= 1.1f)
								{
									unlocked = SurvivalStar.GetStarValue(SurvivalStar.StarType.Ocean_1) > 0;
								}
								if(fish.MinSize >= 1.2f)
								{
									unlocked = SurvivalStar.GetStarValue(SurvivalStar.StarType.Ocean_2) > 0;
								}
							}
						}
						// Achievement requirements run after the star check, so a missing
						// achievement can still lock a creature whose star tier is unlocked.
						if (requirement.Length > 0) {
							for (int r = 0; r < requirement.Length; r++) {
								if (!SteamStatsAndAchievements.IsAchieved (requirement [r].Achievement)) {
									unlocked = false;
									break;
								}
							}
						}
						// Locked entries show the lock sprite and have their name text blanked.
						clone.LockedSprite.gameObject.SetActive (!unlocked);
						if (unlocked) {
							clone.GetComponent<tk2dTextMesh> ().text = fish.name;
						} else {
							clone.GetComponent<tk2dTextMesh> ().text = string.Empty;
						}
						// Child 0 of the prefab is copied as the preview model. Any
						// FollowTargetRotation variants are removed from the copy, and its tail
						// animators are switched to unscaled delta time.
						GameObject model = Instantiate (fish.transform.GetChild (0).gameObject);

						List<MonoBehaviour> destroy = new List<MonoBehaviour> ();
						destroy.AddRange (model.GetComponentsInChildren<Assets.Game.Code.Entities.Display.FollowTargetRotation> ());
						destroy.AddRange (model.GetComponentsInChildren<Assets.Game.Code.Entities.Display.FollowTargetRotation2> ());
						destroy.AddRange (model.GetComponentsInChildren<Assets.Game.Code.Entities.Display.FollowTargetRotation3> ());
						foreach (var an in model.GetComponentsInChildren<TailAnimator2>()) {
							an.DeltaType = TailAnimator2.EFDeltaType.UnscaledDeltaTime;
						}
						foreach (MonoBehaviour des in destroy) {
							Destroy (des);
						}

						model.transform.parent = clone.transform;
						// Base pose inside the button: scale 3, and position (0,1,3) plus the
						// prefab child's own offset times 5. The type checks below then adjust or
						// replace these values.
						model.transform.localScale = Vector3.one * 3f;
						model.transform.localPosition = new Vector3 (0f, 1f, 3f) + fish.transform.GetChild (0).localPosition * 5;
						model.transform.localEulerAngles = new Vector3 (0f, 46.2f, 0f);

						if (fish is Bass) {
							model.transform.localScale += Vector3.one;
						}
						if (fish is Placoderm) {
							model.transform.localPosition += new Vector3 (1.17f, 0f, 0);
						}
						if (fish is Titanichtys) {
							model.transform.localEulerAngles = new Vector3 (0f, 136.4f, 0f);
						}
						// The speed is set to 1 / timeScale to cancel out the game's time scale.
						// At timeScale 0.5 the speed becomes 2, so the clip still plays at
						// real-time pace.
						if (model.GetComponent<Animation> ().GetClip ("Idle") != null) {
							model.GetComponent<Animation> ().Play ("Idle");
							model.GetComponent<Animation> () ["Idle"].speed = 1f / Time.timeScale;
						}
						if (model.GetComponent<Animation> () ["Drink"] != null) {
							model.GetComponent<Animation> () ["Drink"].speed = 1f / Time.timeScale;
						}
						if (model.GetComponent<Animation> () ["Idle-Happy"] != null) {
							model.GetComponent<Animation> () ["Idle-Happy"].speed = 1f / Time.timeScale;
						}
						clone.Animation = model.GetComponent<Animation> ();

						// Type-specific poses. Several of these replace position, scale or
						// rotation outright, so they win over the base pose set above.
						if (fish is MantisShrimp) {
							model.transform.localScale = Vector3.one * 2f;
							model.transform.localEulerAngles = new Vector3 (0f, 151.06f, 0f);
							model.transform.localPosition = Vector3.up * 1.35f;
						}
						if (fish is Crab) {
							model.transform.localScale = Vector3.one * 0.7f;
							model.transform.localEulerAngles = new Vector3 (0f, 151.06f, 0f);
							foreach (var meshFilter in model.GetComponentsInChildren<MeshFilter>()) {
								if (meshFilter.sharedMesh.name == "christmas_things") {
									meshFilter.gameObject.SetActive (false);
								}
							}
						}
						if (fish is ColosalCrab || fish is Seal) {
							model.transform.localScale = Vector3.one * 1.3f;
							model.transform.localEulerAngles = new Vector3 (0f, 151.06f, 0f);
							model.transform.localPosition = Vector3.up * 0.8f;
						}
						if (fish is Megalograptus) {
							model.transform.localEulerAngles = new Vector3 (0f, 151.06f, 0f);
						}
						if (fish is CuttleFish) {
							model.transform.localPosition = Vector3.up * 1.15f;
							model.transform.localEulerAngles = new Vector3 (0f, 221.06f, 0f);

						}
						if (fish is MarineLizardWalkable) {
							model.transform.localPosition = Vector3.up;
							model.transform.localEulerAngles = new Vector3 (9f, 148, 0);
							model.GetComponent<Animation> ().Play ("Stand-Idle");
						}
						if (fish is Pliosaurus || fish is Mosasaurus) {
							model.transform.localPosition = Vector3.up;
							model.transform.localEulerAngles = new Vector3 (9f, 148, 0);
						}


						// Adjustments are read from the prefab, not the copy. They are added after
						// the type-specific pose, so they shift that pose rather than replace it.
						FishSelectModelAdjustments adjust = fish.GetComponentInChildren<FishSelectModelAdjustments>();
						RandomDisableGameobject randomDisableGameobject = model.GetComponentInChildren<RandomDisableGameobject>();
						foreach (DisableInFishSelect disBones in model.GetComponentsInChildren<DisableInFishSelect>()) {
							disBones.gameObject.SetActive (false);
						}
						foreach (JiggleBone disBones in model.GetComponentsInChildren<JiggleBone>()) {
							disBones.gameObject.SetActive (false);
						}

						if (randomDisableGameobject != null) {
							randomDisableGameobject.DeactivateAll ();
						}
						if (adjust != null) {
							model.transform.localPosition += adjust.position;
							model.transform.localRotation *= Quaternion.Euler (adjust.rotation);
							model.transform.localScale += adjust.scale;
						}
						// Every child of the model takes the template's layer, so whatever renders
						// the buttons also renders the model. The model's colliders are turned
						// off.
						foreach (Transform t in model.GetComponentsInChildren<Transform> (true)) {
							t.gameObject.layer = exampleButton.gameObject.layer;
						}
						foreach (Collider coll in model.GetComponentsInChildren<Collider>(true))
						{
							coll.enabled = false;
						}
						// Each LODGroup is flattened. Its first child is moved up to the group's
						// parent and reset, and the group object is destroyed, so only that first
						// level is shown.
						foreach (LODGroup t in model.GetComponentsInChildren<LODGroup> (true)) {
							Transform dest = t.transform.GetChild (0);
							dest.parent = t.transform.parent;
							dest.transform.localPosition = Vector3.zero;
							dest.transform.localScale = Vector3.one;
							Destroy (t.gameObject);

						}
						// This runs after the adjustments, so for a Bass it replaces both the
						// earlier +1 scale and any added adjust.scale with a flat 0.8.
						if (fish is Bass) {
							model.transform.localScale = Vector3.one * 0.8f;
						}

						if (!unlocked) {
							foreach (Renderer meshRenderer in model.GetComponentsInChildren<Renderer>()) {
								meshRenderer.sharedMaterial = LockedMaterial;
							}
						}

						Buttons.Add (clone);

						// Links each new button with the one before it through LeftButton and
						// RightButton, so neighbours in the list can be reached from each other.
						if (Buttons.Count > 1) {
							Buttons [Buttons.IndexOf (clone) - 1].GetComponent<Button> ().RightButton = clone.GetComponent<Button> ();
							clone.GetComponent<Button> ().LeftButton = Buttons [Buttons.IndexOf (clone) - 1].GetComponent<Button> ();
						}
					}
				} catch (NullReferenceException e) {
					Debug.LogException (e);
				}
			}
			exampleButton.gameObject.SetActive(false);
// RefreshDetails indexes Buttons[Selected], so it is called only when at least one button exists.
// The hover state then moves from this object to the first button.
if (Buttons.Count > 0)
{
	RefreshDetails();
	this.GetComponent<Button>().OnHoverOff();

	Buttons[0].GetComponent<Button>().OnHoverOn();
}
}

		/// <summary>
		/// Decides whether a creature prefab may appear in the carousel. The game-mode rules are
		/// checked first, then the server's per-name settings when networked, and last the
		/// creature's own IsPlayable flag.
		/// </summary>
		private static bool CanBeSelected(LivingEntity livingEntity)
		{
			if (Gameplay.Instance.GameMode == Gameplay.Mode.Survival)
			{
				return livingEntity.SpawnType != LivingEntity.SurvivalSpawnType.Special && livingEntity.IsPlayable;
			}

			// In Crab_madness only the listed crab-like types qualify, and IsPlayable is not
			// checked.
			if (Gameplay.Instance.GameMode == Gameplay.Mode.Crab_madness) {
				return livingEntity is RedCrab || livingEntity is PirateCrab || livingEntity is GreenKingCrab
				       || livingEntity is ColosalCrab || livingEntity is MantisShrimp || livingEntity is Megalograptus || livingEntity is Lobster;
			}

			// When networked, a creature with no entry in the loaded server settings is excluded.
			// Otherwise its AllowPlayerSpawn flag decides.
			if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer)
			{
				if (!CustomNetworkManager.Instance.LoadedServerSettings.FishSpawnsEnabled.ContainsKey(livingEntity.name))
				{
					return false;
				}

				return CustomNetworkManager.Instance.LoadedServerSettings.FishSpawnsEnabled[livingEntity.name].AllowPlayerSpawn;
			}

			if (livingEntity.name == "SalmonMale") return false;

			return ((livingEntity != null) && livingEntity.IsPlayable);
		}

		private void Update () {
			SurvivalStarCheck();

			// Nothing is laid out while the slider is hidden or before OnClick has built the list.
			if (!parentSlider.gameObject.activeInHierarchy) {
				return;
			}
			if (Buttons == null) {
				
				return;
			}
			for (int i = 0; i < Buttons.Count; i++) {
				FishSelectButton button = Buttons[i];
				if(button == null) {
					continue;
				}
				bool selected = this.Selected == i;
				int index = i;
				// diff is the offset from the selected index. With Selected 3, button 5 gets diff
				// 2, which gives a target x of 10, and it stays visible while |diff| is at most 4.
				int diff = index - this.Selected;
				bool visible = Math.Abs(diff) <= 4;
				if (selected) {
					// Every move uses Lerp with unscaledDeltaTime * 5, so the buttons ease toward
					// their targets at the same pace whatever the time scale. The selected button
					// grows to 1.5 and drops one unit.
					button.Text.scale = Vector3.Lerp(button.Text.scale, Vector3.one * 0.4f, Time.unscaledDeltaTime * 5);
					button.transform.localScale = Vector3.Lerp(button.transform.localScale, Vector3.one * 1.5f, Time.unscaledDeltaTime * 5);
					button.transform.localPosition = Vector3.Lerp(button.transform.localPosition, STEP * diff + Vector3.down * 1f, Time.unscaledDeltaTime * 5);
				}
				else {
					button.Text.scale = Vector3.Lerp(button.Text.scale, Vector3.one * 0.25f, Time.unscaledDeltaTime * 5);
					if (button.gameObject.activeSelf) {
						button.transform.localScale = Vector3.Lerp(button.transform.localScale, Vector3.one, Time.unscaledDeltaTime * 5);
						button.transform.localPosition = Vector3.Lerp(button.transform.localPosition, STEP * diff, Time.unscaledDeltaTime * 5);
					} else {
						// A hidden button is snapped one extra STEP further out, so when it
						// becomes visible it slides in from outside rather than jumping in place.
						button.transform.localScale = Vector3.one;
						int plusMinus = diff > 0 ? 1 : -1;
						button.transform.localPosition =  STEP * (diff + plusMinus);
					}

				}
				button.gameObject.SetActive(visible);
			}

			// The preview spins 30 degrees per real-time second.
			ModelRoot.localEulerAngles += Vector3.up * Time.unscaledDeltaTime * 30f;
			if (tail)
				tail.progress += Time.unscaledDeltaTime;
		}

		void SurvivalStarCheck()
		{
			bool NoStarsNeeded = true;
			SurvivalButtonLock.SetActive(!NoStarsNeeded);
		}

		/// <summary>
		/// Finds the button by reference in Buttons. Its index becomes Selected, which drives both
		/// Update's layout and RefreshDetails. The preview's rotate-and-zoom is then reset.
		/// </summary>
		public void OnClicked(FishSelectButton b) {
			if (Buttons.Contains(b)) {
				Selected = Buttons.IndexOf(b);
				Audiomanager.Instance.PlaySoundEffect("SelectFish", 1f, false);
				RefreshDetails();
				ModelRoot.GetComponent<Scripts.RotateAndZoomUI>().Reset();
			}
			else {
				Debug.LogError("buttons not containg");
			}
		}

		/// <summary>
		/// Redraws the stats panel and the preview for Buttons[Selected], using the chosen skin
		/// when one applies. Selected must be a valid index. The old preview is destroyed and a new
		/// one is built on each call.
		/// </summary>
		private void RefreshDetails()
		{
			LivingEntity entity = Buttons[Selected].ThisLivingEntity;
			if (entity.Skins.Count > 0)
			{
				NextSkin.gameObject.SetActive(true);
				PreviousSkin.gameObject.SetActive(true);
				// Wraps the skin index: below -1 it is set to Count, and at or past Count it
				// resets to -1. When SelectedSkin is not -1, that skin prefab replaces the base
				// entity for everything below.
				if (SelectedSkin < -1)
				{
					SelectedSkin = entity.Skins.Count;
				}
				if (SelectedSkin >= entity.Skins.Count)
				{
					SelectedSkin = -1;
				}

				if (SelectedSkin != -1)
				{
					entity = Buttons[Selected].ThisLivingEntity.Skins[SelectedSkin];
				}
			}
			else
			{
				// A Dolphin keeps its arrows even with no skins, since they also change
				// Dolphin.WorldwideRace.
				if (entity is Dolphin)
				{
					NextSkin.gameObject.SetActive(true);
					PreviousSkin.gameObject.SetActive(true);
				}
				else
				{
					NextSkin.gameObject.SetActive(false);
					PreviousSkin.gameObject.SetActive(false);
				}
				SelectedSkin = -1;
			}
			// Read from the shown entity, so a skin's Sail is used. When a Sail is present, it
			// replaces the drag, max speed and steering values further down.
			Sail sail = entity.GetComponent<Sail>();

			//CHECK FOR REQUIREMENT
			RequiresAchievement[] requirement = entity.GetComponents<RequiresAchievement>();
			bool unlocked = true;
			Requirement fulfilIt = null;
			// Records the first unmet requirement so that its achievement name and description can
			// be shown as the lock reason.
			if (requirement.Length > 0)
			{

				for (int r = 0; r < requirement.Length; r++)
				{
					if (!requirement[r].IsFulfilled())
					{
						unlocked = false;
						fulfilIt = requirement[r];
						break;
					}
				}
			}
			int cost = entity.Cost;
			// When networked, the server's per-name price replaces the prefab's Cost in the
			// displayed price and its colour.
			if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer)
			{
				if (CustomNetworkManager.Instance.LoadedServerSettings.FishSpawnsEnabled.ContainsKey(entity.name))
				{
					cost = CustomNetworkManager.Instance.LoadedServerSettings.FishSpawnsEnabled[entity.name].Price;
				}
			}

			// A cost of 0 shows "Free". The colour compares it with the player's currency: with
			// cost 10, an amount of 9 shows red, 10 shows yellow and 11 shows green.
			Price.text = cost == 0 ? "Free" : cost + string.Empty;
			if (PlayerCurrency.Amount < cost)
			{
				Price.color = Color.red;
			}
			if (PlayerCurrency.Amount == cost)
			{
				Price.color = Color.yellow;
			}
			if (PlayerCurrency.Amount > cost)
			{
				Price.color = Color.green;
			}


			string starRequirementText = String.Empty;

			// The same tier rules as in OnClick, but here they run after the achievement check and
			// overwrite its result. They also set the star text shown for a lock. An unlocked
			// Survival creature hides the currency sprite and price.
			if(Gameplay.GM == Gameplay.Mode.Survival)
			{
				if(SceneManager.GetActiveScene().name.Equals("river map", StringComparison.CurrentCultureIgnoreCase))
				{
					if(entity.MinSize <= 0.59f)
					{
						unlocked = SurvivalStar.GetStarValue(SurvivalStar.StarType.River_0) > 0;
						starRequirementText = "Requires #1 star Bronze or better";

					}
					if(entity.MinSize >= 0.59f && entity.MinSize <= 0.84f)
					{
						unlocked = SurvivalStar.GetStarValue(SurvivalStar.StarType.River_1) > 0;
						starRequirementText = "Requires #2 star Bronze or better";
					}
					if(entity.MinSize >= 0.84f)
					{
						unlocked = SurvivalStar.GetStarValue(SurvivalStar.StarType.River_2) > 0;
						starRequirementText = "Requires #3 star Bronze or better";
					}
				}
				if(SceneManager.GetActiveScene().name.Equals("beta map", StringComparison.CurrentCultureIgnoreCase))
				{
					if(entity.Cost <= 6)
					{
						unlocked = SurvivalStar.GetStarValue(SurvivalStar.StarType.Swamp_0) > 0;
						starRequirementText = "Requires #1 star Bronze or better";
					}
					if(entity.Cost >= 7 && entity.Cost <= 25)
					{
						unlocked = SurvivalStar.GetStarValue(SurvivalStar.StarType.Swamp_1) > 0;
						starRequirementText = "Requires #2 star Bronze or better";
					}
					if(entity.Cost >= 26)
					{
						unlocked = SurvivalStar.GetStarValue(SurvivalStar.StarType.Swamp_2) > 0;
						starRequirementText = "Requires #3 star Bronze or better";
					}
				}
				if(SceneManager.GetActiveScene().name.Equals("Coralreef map", StringComparison.CurrentCultureIgnoreCase))
				{
					if(entity.MinSize <= 0.5f)
					{
						unlocked = SurvivalStar.GetStarValue(SurvivalStar.StarType.Ocean_0) > 0;
						starRequirementText = "Requires #1 star Bronze or better";
					}
					if(entity.MinSize >= 0.51f && entity.MinSize <= 1.1f)
					{
						unlocked = SurvivalStar.GetStarValue(SurvivalStar.StarType.Ocean_1) > 0;
						starRequirementText = "Requires #2 star Bronze or better";
					}
					if(entity.MinSize >= 1.2f)
					{
						unlocked = SurvivalStar.GetStarValue(SurvivalStar.StarType.Ocean_2) > 0;
						starRequirementText = "Requires #3 star Bronze or better";
					}
				}
				if(!unlocked)
				{
					CurrencySprite.gameObject.SetActive(true);
					CurrencySprite.SetSprite ("locked");
					LockedText.text = starRequirementText;
				}
				else
				{
					CurrencySprite.gameObject.SetActive(false);
					Price.text = string.Empty;
				}
			}
			else
			{
				CurrencySprite.gameObject.SetActive(true);
				// Outside the Survival branch, the sprite is "locked" when locked, otherwise
				// "currency2" in Survival and "currency" in other modes.
				CurrencySprite.SetSprite(unlocked ? Gameplay.Instance.GameMode == Gameplay.Mode.Survival ? "currency2" : "currency" : "locked");
				if(!unlocked)
				{
					if(fulfilIt is RequiresAchievement)
					{
						LockedText.text = "Requires achievement:\n" + SteamStatsAndAchievements.GetName((fulfilIt as RequiresAchievement).Achievement) + ": " + SteamStatsAndAchievements.GetDescription((fulfilIt as RequiresAchievement).Achievement);
					}
				}
			}
			LockedAnchor.SetActive(!unlocked);
			UnlockedAnchor.SetActive(unlocked);
			// Shown values are derived from the entity. AttackSpeed 2 shows "1.5/s", and
			// MovemSpeed 3 shows "+3m/s" speed and "15m/s" max speed.
			BITE_SPEED.text = (entity.AttackSpeed * 0.75f).ToString("0.0") + "/s";
			SPEED.text = "+" + entity.MovemSpeed + "m/s";
			MAX_SPEED.text = 5f * entity.MovemSpeed + "m/s";
			DRAG.text = "-" + Fish.Drag * 10f + "%/s";
			STEERING.text = 1.5f + string.Empty;
			if (entity is Fish) {
				TURN_SPEED.text = (entity as Fish).RotationSpeed + "°/s";
			}
			// Turn speed and drag rows are shown only for Fish entities.
			TURN_SPEED.transform.parent.gameObject.SetActive(entity is Fish);
			DRAG.transform.parent.gameObject.SetActive(entity is Fish);
			if (sail)
			{
				DRAG.text = "-" + 1f * sail.Drag + "%/s";
				MAX_SPEED.text = 2f * sail.MaxSpeed + "m/s";
				STEERING.text = sail.SteeringStrenght + string.Empty;
			}
			// Weight is 5 * MinSize cubed, so MinSize 2 gives "40.00KG". Damage and HP come from
			// the shared calculators, scaled by 100 and rounded to whole numbers.
			WEIGHT.text = (entity.MinSize * entity.MinSize * entity.MinSize * 5).ToString("0.00") + "KG";
			DMG.text = (LivingEntity.CalculateDamage(entity.MinSize) * 100 * entity.DamageStat).ToString("0") + string.Empty;
			HP.text = (ActiveThing.CalculateMaxHP(entity.MinSize, entity.HealthStat) * 100).ToString("0") + string.Empty;
			SKIN.text = entity.Skin.ToString();
			JAWS.text = entity.Mouth.ToString();
			GROUP.text = entity.MakeGroups ? "Yes" : "No";

			string roams = string.Empty;

			// Buckets RoamStrenght from the highest threshold down, so 0.25 shows "Far". A value
			// at or below 0.01 leaves the row empty.
			if (entity.RoamStrenght > 0.29)
			{
				roams = "Very Far";
			}
			else if (entity.RoamStrenght > 0.2)
			{
				roams = "Far";
			}
			else if (entity.RoamStrenght > 0.12)
			{
				roams = "Average";
			}
			else if (entity.RoamStrenght > 0.05)
			{
				roams = "Close";
			}
			else if (entity.RoamStrenght > 0.01)
			{
				roams = "Very Close";
			}

			ROAM.text = roams;
			REPRODUC.text = entity.SpawnType.ToString();
			// Destroy is deferred until the end of the frame, so removing every child by index in
			// this loop does not shift the remaining indices.
			for (int i = 0; i < ModelRoot.childCount; i++)
			{
				Destroy(ModelRoot.GetChild(i).gameObject);
			}
			// Each ability slot shows its icon and tooltip when the entity has that ability.
			// Otherwise the icon is cleared and the tooltip is turned off.
			if (entity.Passive != null)
			{
				Passive.enabled = true;

				PassiveI.Texture = entity.Passive.Icon;
				Passive.title = "Passive: " + entity.Passive.name;
				Passive.text = entity.Passive.Description;
				Passive.icon = entity.Passive.Icon;
			}
			else
			{
				PassiveI.Texture = null;
				Passive.enabled = false;
			}
			if (entity.Active != null)
			{
				Active.enabled = true;
				ActiveI.Texture = entity.Active.Icon;

				Active.title = "Active: " + entity.Active.name;
				Active.text = entity.Active.Description;
				Active.icon = entity.Active.Icon;
			}
			else
			{
				ActiveI.Texture = null;

				Active.enabled = false;
			}
			if (entity.Ultimate != null)
			{
				Ultimate.enabled = true;
				UltimateI.Texture = entity.Ultimate.Icon;

				Ultimate.title = "Ultimate: " + entity.Ultimate.name;
				Ultimate.text = entity.Ultimate.Description;

			}
			else
			{
				UltimateI.Texture = null;
				Ultimate.enabled = false;
			}
			// Tooltip text for the entity's skin and mouth types. Any other enum value leaves the
			// previous text in place.
			switch (entity.Skin)
			{
			case ActiveThing.SkinType.Leather:
				Defence.title = "Protection bonus: None";
				Defence.text = "Increased acceleration and turning speed by +30%.\n\nIs vulnerable to teeth attacks, those deal additional +30% damage.\nBut reduces damage from all other attacks by -15%.";
				break;
			case ActiveThing.SkinType.Scale:
				Defence.title = "Protection bonus: Scales";
				Defence.text = "Scales are the most popular protection amongst fish due to its multifunctionality.\n\nIt has no disadvantages and no advantages.\n\nReduces all damage taken by -15%";
				break;
			case ActiveThing.SkinType.Plate:
				Defence.title = "Protection bonus: Plate";
				Defence.text = "Thick armor reduces acceleration and turning speed by -30%.\n\nIs vulnerable to beak / crush attacks, those deal additional +30% damage.\n\nBut reduces damage from all other attacks by -30%.\n\nTeeth attacks often slide and fail to remain bitten in. Those who manage to do so will not last longer than 1sec.";
				break;
			}
			switch (entity.Mouth)
			{
			case ActiveThing.MouthType.Empty:

				Damage.title = "Attack bonus: None";
				Damage.text = "Without teeth inside mouth it's possible to swallow larger food at once, but gives no extra damage whatsoever.\n\nBites last 1.5sec.";

				break;
			case ActiveThing.MouthType.Teeth:
				Damage.title = "Attack bonus: Teeth";
				Damage.text = "Very effective against no protection by dealing addiional +30% damage.\n\nBites last 3sec.";
				break;
			case ActiveThing.MouthType.Beak:
				Damage.title = "Attack bonus: Beak / Crush";
				Damage.text = "Very effective against thick plate protection by dealing addiional +30% damage.\n\nBites last 1sec.";
				break;
			}

			GameObject model = Instantiate(entity.transform.GetChild(0).gameObject);

			if (entity is Dolphin)
			{
				// The Dolphin coroutine runs on the prefab's renderer and on the preview copy.
				StartCoroutine(Dolphin.ChangeMyRace(entity.GetComponentInChildren<SkinnedMeshRenderer>()));
				StartCoroutine(Dolphin.ChangeMyRace(model.GetComponentInChildren<SkinnedMeshRenderer>()));
			}
			foreach (var an in model.GetComponentsInChildren<TailAnimator2>())
			{
				an.DeltaType = TailAnimator2.EFDeltaType.UnscaledDeltaTime;
			}
			List<MonoBehaviour> destroy = new List<MonoBehaviour>();
			destroy.AddRange(model.GetComponentsInChildren<Assets.Game.Code.Entities.Display.FollowTargetRotation>());
			destroy.AddRange(model.GetComponentsInChildren<Assets.Game.Code.Entities.Display.FollowTargetRotation2>());
			destroy.AddRange(model.GetComponentsInChildren<Assets.Game.Code.Entities.Display.FollowTargetRotation3>());
			foreach (MonoBehaviour des in destroy)
			{
				Destroy(des);
			}
			// Base preview pose under ModelRoot: scale 8, the prefab child's own offset, and a
			// 40-degree yaw. The type checks below change it.
			model.transform.parent = ModelRoot.transform;
			model.transform.localScale = Vector3.one * 8;
			model.transform.localPosition = Vector3.zero + entity.transform.GetChild(0).localPosition;
			model.transform.localEulerAngles = new Vector3(0, 40, 0);


			if (entity is Placoderm)
			{
				model.transform.localPosition += new Vector3(4, 0, 0);
			}
			if (entity is Titanichtys)
			{
				model.transform.localEulerAngles = new Vector3(0f, 121f, 0f);
			}

			if (entity is MantisShrimp)
			{
				model.transform.localPosition += new Vector3(0f, 2f, 0f);
				model.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
			}
			if (entity is CuttleFish)
			{
				model.transform.localPosition += new Vector3(0f, 2f, 0f);
				model.transform.localEulerAngles = new Vector3(0f, 221f, 0f);
			}


			if (entity is Crab)
			{
				model.transform.localPosition += new Vector3(0f, 2f, 0f);
				model.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
				model.transform.localScale = Vector3.one * 3;
				model.GetComponent<Animation>()["Idle"].speed = 1f / Time.timeScale;
				if (model.GetComponent<Animation>()["Drink"] != null)
				{
					model.GetComponent<Animation>()["Drink"].speed = 1f / Time.timeScale;
				}
				foreach (var meshFilter in model.GetComponentsInChildren<MeshFilter>())
				{
					if (meshFilter.sharedMesh.name == "christmas_things")
					{
						meshFilter.gameObject.SetActive(false);
					}
				}


			}
			if (entity is ColosalCrab)
			{
				model.transform.localScale = Vector3.one * 3.3f;
				model.transform.localEulerAngles = new Vector3(0, 151.06f, 0);
				model.transform.localPosition = -Vector3.up * 1f;
			}
			if (entity is Megalograptus)
			{
				model.transform.localScale = Vector3.one * 8.5f;
				model.transform.localEulerAngles = new Vector3(0, 151.06f, 0);
			}

			if (entity is Squid)
			{
				model.transform.localScale = Vector3.one * 3.3f;
				model.GetComponent<Animation>().Play("SwimBackward");
				model.GetComponent<Animation>()["SwimBackward"].speed = 1f / Time.timeScale;
			}

			// Only one of these branches runs. Pliosaurus or Mosasaurus come first, then
			// MarineLizardWalkable, then other Fish, which play "Idle" or else hand their tail to
			// Update.
			if (entity is Pliosaurus || entity is Mosasaurus)
			{
				model.transform.localPosition = Vector3.up;
				model.transform.localEulerAngles = new Vector3(9f, 148, 0);
				model.GetComponent<Animation>().Play("Idle");
			}
			else if (entity is MarineLizardWalkable)
			{
				model.GetComponent<Animation>().Play("Swim-Idle");
				model.GetComponent<Animation>()["Swim-Idle"].speed = 1f / Time.timeScale;
				model.transform.localScale = Vector3.one * 12;
				model.transform.localPosition = new Vector3(4.8f, 0, 0);
				model.transform.localEulerAngles = new Vector3(15f, 140.06f, 0f);
			}
			else if (entity is Fish) {
				if (model.GetComponent<Animation>().GetClip("Idle") != null) {
					model.GetComponent<Animation>().Play("Idle");
					model.GetComponent<Animation>()["Idle"].speed = 1f / Time.timeScale;
				}
				else {
					tail = model.GetComponentInChildren<AutoTailSwim>();
				}
			}
			foreach (DisableInFishSelect disBones in model.GetComponentsInChildren<DisableInFishSelect>())
			{
				disBones.gameObject.SetActive(false);
			}
			// Runs after the branch above, so an "Idle-Happy" clip, when present, replaces
			// whatever clip was started there.
			if (model.GetComponent<Animation>()["Idle-Happy"] != null)
			{
				model.GetComponent<Animation>().Play("Idle-Happy");
				model.GetComponent<Animation>()["Idle-Happy"].speed = 1f / Time.timeScale;
			}

			FishSelectModelAdjustments adjust = entity.GetComponentInChildren<FishSelectModelAdjustments>();
			RandomDisableGameobject randomDisableGameobject = model.GetComponentInChildren<RandomDisableGameobject>();
			if (randomDisableGameobject != null)
			{
				randomDisableGameobject.DeactivateAll();
			}
			if (adjust != null)
			{
				model.transform.localPosition += adjust.position;
				model.transform.localRotation *= Quaternion.Euler(adjust.rotation);
				model.transform.localScale += adjust.scale;
			}
			// Same layer, LOD flattening and locked material steps as in OnClick, so the preview
			// renders like the carousel models.
			foreach (Transform t in model.GetComponentsInChildren<Transform>(true))
			{
				t.gameObject.layer = exampleButton.gameObject.layer;
			}
			foreach (LODGroup t in model.GetComponentsInChildren<LODGroup>(true))
			{
				Transform dest = t.transform.GetChild(0);
				dest.parent = t.transform.parent;
				dest.transform.localPosition = Vector3.zero;
				dest.transform.localScale = Vector3.one;
				Destroy(t.gameObject);

			}
			if (!unlocked)
			{
				foreach (Renderer meshRenderer in model.GetComponentsInChildren<Renderer>())
				{
					meshRenderer.sharedMaterial = LockedMaterial;
				}
			}



			// The spawn toggles refresh their sprites by entity name. With a skin selected, that
			// is the skin's name.
			AllowBotSpawn.ChangeSprite(entity.name);
			AllowPlayerSpawn.ChangeSprite(entity.name);

		}

		/// <summary>
		/// Commits the selected creature. It checks achievements and funds, stores the choice in
		/// FishSelectButton's static fields, and replaces the player's current creature. The click
		/// sound plays whether or not the choice goes through.
		/// </summary>
		void SPAWN()
		{

			if (Buttons.Count <= Selected)
			{
				return;
			}
			LivingEntity entity = Buttons[Selected].ThisLivingEntity;
			RequiresAchievement[] requirement = entity.GetComponents<RequiresAchievement>();
			bool unlocked = true;
			if (requirement.Length > 0)
			{
				for (int r = 0; r < requirement.Length; r++)
				{
					if (!SteamStatsAndAchievements.IsAchieved(requirement[r].Achievement))
					{
						unlocked = false;
						break;
					}
				}
			}

			// When networked, funds are judged by the server price, and a creature with no server
			// entry counts as unaffordable. Survival ignores cost altogether.
			bool hasEnoughMoney = entity.Cost <= PlayerCurrency.Amount;
			if (CustomNetworkManager.IsServer || CustomNetworkManager.IsClient)
			{
				hasEnoughMoney = CustomNetworkManager.Instance.LoadedServerSettings.FishSpawnsEnabled.ContainsKey(entity.name) && CustomNetworkManager.Instance.LoadedServerSettings.FishSpawnsEnabled[entity.name].Price <= PlayerCurrency.Amount;
			}

			if (Gameplay.Instance.GameMode == Gameplay.Mode.Survival)
			{
				hasEnoughMoney = true;
			}
			if (hasEnoughMoney && unlocked)
			{
				// The skin index and entity are stored statically, where other code can read them
				// after this screen closes.
				FishSelectButton.SkinId = SelectedSkin;
				FishSelectButton.CurrentlySelectedLivingEntity = entity;

				SpectateButton.IsSpectating = false;
				PlaytimeMenu.Instance.Turn(true);
				if (PlayerController.Instance != null)
				{
					// The current creature takes 1,000,000 damage credited to itself, and then the
					// controller component is destroyed.
					if (PlayerController.Instance.CurrentLivingEntity != null)
						PlayerController.Instance.CurrentLivingEntity.TakeDamage(1000000, PlayerController.Instance.CurrentLivingEntity, LivingEntity.DamageType.Normal);
					Destroy(PlayerController.Instance);
				}
			}
			Audiomanager.Instance.PlaySoundEffectMixer("click_play", 1f, "ui_click", 0f);
		}

	}
}

/*
 * Fills a fish info panel from a LivingEntity. The panel shows the entity's name and speed. It
 * shows size, damage and health at four sizes stepped up from MinSize. For each of the passive,
 * active and ultimate abilities it shows the name, description and icon. Awake publishes the
 * instance through Instance and hides the panel. Setting Entity to a different value reloads it,
 * and setting it to null hides the panel.
 */
using Code.Core.Client.UI.Scripts;
using UnityEngine;

namespace Assets.Code.GameLogic.UI.Extensions
{
	public class FishDescription : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake. The last instance to wake up wins.
		/// </summary>
		public static FishDescription Instance;
		[SerializeField]
		private GameObject _passive;
		[SerializeField]
		private GameObject _active;
		[SerializeField]
		private GameObject _ultimate;
		[SerializeField]
		private tk2dTextMesh _size1;
		[SerializeField]
		private tk2dTextMesh _size3;
		[SerializeField]
		private tk2dTextMesh _size5;
		[SerializeField]
		private tk2dTextMesh _size10;
		[SerializeField]
		private tk2dTextMesh _hp1;
		[SerializeField]
		private tk2dTextMesh _hp3;
		[SerializeField]
		private tk2dTextMesh _hp5;
		[SerializeField]
		private tk2dTextMesh _hp10;
		[SerializeField]
		private tk2dTextMesh _speed;
		[SerializeField]
		private tk2dTextMesh _damage1;
		[SerializeField]
		private tk2dTextMesh _damage3;
		[SerializeField]
		private tk2dTextMesh _damage5;
		[SerializeField]
		private tk2dTextMesh _damage10;
		[SerializeField]
		private tk2dTextMesh _passiveName;
		[SerializeField]
		private tk2dTextMesh _passiveDescription;
		[SerializeField]
		private tk2dTextMesh _activeName;
		[SerializeField]
		private tk2dTextMesh _activeDescription;
		[SerializeField]
		private tk2dTextMesh _ultimateName;
		[SerializeField]
		private tk2dTextMesh _ultimateDescription;
		[SerializeField]
		private tk2dTextMesh _nameLabel;
		[SerializeField]
		private Icon _passiveIcon;
		[SerializeField]
		private Icon _activeIcon;
		[SerializeField]
		private Icon _ultimateIcon;
		private LivingEntity _entity;

		public LivingEntity Entity
		{
			get
			{
				return _entity;
			}
			set
			{
				// Assigning the same entity again skips Reload.
				if (_entity != value) {
					_entity = value;
					Reload ();
				}
			}
		}

		private void Awake()
		{
			Instance = this;
			gameObject.SetActive (false);
		}

		private void Reload()
		{
			// A non-null entity fills the labels but does not activate the panel itself.
			if (_entity == null) {
				gameObject.SetActive (false);
				return;
			}
			_nameLabel.text = _entity.name;
			_speed.text = _entity.MovemSpeed + "m/s";
			// The four columns use MinSize plus 0, 0.3, 0.6 and 1.35. For MinSize 1.22 they show
			// 1.2m, 1.5m, 1.8m and 2.6m.
			_size1.text = _entity.MinSize.ToString ("0.0") + "m";
			_size3.text = (_entity.MinSize + 0.3f).ToString ("0.0") + "m";
			_size5.text = (_entity.MinSize + 0.6f).ToString ("0.0") + "m";
			_size10.text = (_entity.MinSize + 1.35f).ToString ("0.0") + "m";
			// The damage is CalculateDamage at that size, times 100, times DamageStat, rounded to
			// a whole number. A base of 0.25 with DamageStat 1.2 shows 30.
			_damage1.text = (LivingEntity.CalculateDamage (_entity.MinSize) * 100f * _entity.DamageStat).ToString ("0") + string.Empty;
			_damage3.text = (LivingEntity.CalculateDamage (_entity.MinSize + 0.3f) * 100f * _entity.DamageStat).ToString ("0") + string.Empty;
			_damage5.text = (LivingEntity.CalculateDamage (_entity.MinSize + 0.6f) * 100f * _entity.DamageStat).ToString ("0") + string.Empty;
			_damage10.text = (LivingEntity.CalculateDamage (_entity.MinSize + 1.35f) * 100f * _entity.DamageStat).ToString ("0") + string.Empty;
			// The health is CalculateMaxHP at that size and HealthStat, times 100 and rounded.
			_hp1.text = (ActiveThing.CalculateMaxHP (_entity.MinSize, _entity.HealthStat) * 100f).ToString ("0") + string.Empty;
			_hp3.text = (ActiveThing.CalculateMaxHP (_entity.MinSize + 0.3f, _entity.HealthStat) * 100f).ToString ("0.") + string.Empty;
			_hp5.text = (ActiveThing.CalculateMaxHP (_entity.MinSize + 0.6f, _entity.HealthStat) * 100f).ToString ("0") + string.Empty;
			_hp10.text = (ActiveThing.CalculateMaxHP (_entity.MinSize + 1.35f, _entity.HealthStat) * 100f).ToString ("0") + string.Empty;
			if (_entity.Passive != null) {
				_passiveName.text = _entity.Passive.name + "\n";
				_passiveDescription.text = _entity.Passive.Description;
				_passiveIcon.Texture = _entity.Passive.Icon;
			} else {
				_passiveName.text = "none\n";
				_passiveDescription.text = string.Empty;
				_passiveIcon.Texture = null;
			}
			if (_entity.Active != null) {
				_activeName.text = _entity.Active.name + "\n";
				_activeDescription.text = _entity.Active.Description;
				_activeIcon.Texture = _entity.Active.Icon;
			} else {
				_activeName.text = "none\n";
				_activeDescription.text = string.Empty;
				_activeIcon.Texture = null;
			}
			if (_entity.Ultimate != null) {
				_ultimateName.text = _entity.Ultimate.name + "\n";
				_ultimateDescription.text = _entity.Ultimate.Description;
				_ultimateIcon.Texture = _entity.Ultimate.Icon;
			} else {
				_ultimateName.text = "none\n";
				_ultimateDescription.text = string.Empty;
				_ultimateIcon.Texture = null;
			}
		}
	}
}

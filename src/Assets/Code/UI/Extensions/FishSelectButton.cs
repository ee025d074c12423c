/*
 * One selectable fish in the fish-selection list. Clicks are forwarded to its Filter. On enable,
 * it speeds up its swim, idle and drink animations against the current time scale.
 */
using UnityEngine;

namespace Assets.Code.UI.Extensions
{
	public class FishSelectButton : MonoBehaviour
	{
		/// <summary>
		/// A shared value across all buttons, starting at -1.
		/// </summary>
		public static int SkinId = -1;
		public Animation Animation;
		public LivingEntity ThisLivingEntity;
		public tk2dTextMesh Text;
		public tk2dSlicedSprite backGround;
		public tk2dSprite LockedSprite;

		public static LivingEntity CurrentlySelectedLivingEntity { get; set; }

		public FishSelectFilterButton Filter { get; set; }

		private void Start()
		{
			GetComponent<tk2dUIItem> ().OnClick += OnClick;
		}

		private void OnEnable()
		{
			if (Animation != null) {
				if (Animation ["Swim"] != null) {
					// Dividing by Time.timeScale keeps the clip at twice its normal real-time
					// speed whatever the scale. At a scale of 0.5 the speed is set to 4.
					Animation ["Swim"].speed = 2f / Time.timeScale;
				}
				if (Animation ["Idle"] != null) {
					Animation ["Idle"].speed = 2f / Time.timeScale;
				}
				if (Animation ["Drink"] != null) {
					Animation ["Drink"].speed = 2f / Time.timeScale;
				}
			}
		}

		private void OnClick()
		{
			// Filter must be assigned before the first click.
			Filter.OnClicked (this);
		}
	}
}

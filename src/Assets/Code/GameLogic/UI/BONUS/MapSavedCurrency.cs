/*
 * Shows the saved coin count for the map named in MapName and moves the coin icon to sit just past
 * the number. An unrecognised name leaves the count at -1, which is displayed as "-1".
 */
using Assets.Code.GameLogic;
using Assets.Code.Generic;
using UnityEngine;

namespace Assets.Code.GameLogic.UI.BONUS
{
	public class MapSavedCurrency : MonoBehaviour
	{

		public string MapName = "River map";

		public Transform CurrencySprite;

		void OnEnable()
		{
			float number = -1;
			if (MapName == "River map")
			{
				 number = PlayerCurrency.RiverCoins;
			}
			else if (MapName == "Beta map")
			{
				number = PlayerCurrency.SwampCoins;
			}
			else if (MapName == "Alpha map")
			{
				number = PlayerCurrency.CoralReefCoins;
			}
			else if (MapName == "Great Map")
			{
				number = PlayerCurrency.PrehistoricCoins;
			}
			// The cast drops any fraction, so 12.9 coins is shown as "12".
			string width = ((int)number) + (string.Empty);
			gameObject.GetComponent<tk2dTextMesh>().text = width;
			// Each extra digit moves the icon 0.4 further right: 1 digit is 1.4, 3 digits is 2.2;
			// 5 or more characters leave the icon where it was.
			if (width.Length == 0)
				CurrencySprite.transform.localPosition = new Vector3(1.4f, 0, 0);
			if (width.Length == 1)
				CurrencySprite.transform.localPosition = new Vector3(1.4f, 0, 0);
			if (width.Length == 2)
				CurrencySprite.transform.localPosition = new Vector3(1.8f, 0, 0);
			if (width.Length == 3)
				CurrencySprite.transform.localPosition = new Vector3(2.2f, 0, 0);
			if (width.Length == 4)
				CurrencySprite.transform.localPosition = new Vector3(2.6f, 0, 0);
		}
	}
}

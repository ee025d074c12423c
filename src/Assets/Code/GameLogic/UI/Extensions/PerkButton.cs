/*
 * Unity component in the UI extensions namespace whose only member, the private OnClickPerk
 * method, has an empty body.
 */
using UnityEngine;




namespace Assets.Code.GameLogic.UI.Extensions
{
	public class PerkButton : MonoBehaviour {
		
		private void OnClickPerk()
		{

		}
	}
}

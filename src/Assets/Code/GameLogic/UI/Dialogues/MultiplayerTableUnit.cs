/*
 * Holds references to the text meshes and highlight sprite of one player-table row.
 * MultiplayerTable clones it and fills these fields.
 */
using UnityEngine;

namespace Assets.Code.GameLogic.UI.Dialogues
{
	public class MultiplayerTableUnit : MonoBehaviour
	{
		public tk2dSlicedSprite sprite;
		public tk2dTextMesh Name;
		public tk2dTextMesh Fish;
		public tk2dTextMesh Level;
		public tk2dTextMesh Coins;
		public tk2dTextMesh KDA;
		public tk2dTextMesh Ping;
	}
}

/*
 * One row of the server list. Its tk2dUIItem click sets the row as the owning ServerList's
 * Selected item. It carries the row's display labels, IP, match snapshot, password and password
 * icon.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking.Match;

namespace Assets.Code.GameLogic.UI.Dialogues.ServerSelect
{
	public class ServerSelectItem : MonoBehaviour
	{
		public ServerList List;
		public tk2dTextMesh NAME;
		public tk2dTextMesh PLAYERS;
		public tk2dTextMesh MAP;
		public tk2dTextMesh PING;
		public tk2dSlicedSprite Background;
		public string IP;
		public tk2dSprite PasswordSprite;

		public MatchInfoSnapshot MatchInfo
		{
			get;
			set;
		}

		public string Password
		{
			get;
			set;
		}

		private void OnClick()
		{
			List.Selected = this;
		}

		private void Start()
		{
			// Subscribed in Start, so List must be assigned before the row can be clicked.
			GetComponent<tk2dUIItem> ().OnClick += OnClick;
		}
	}
}

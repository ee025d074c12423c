/*
 * Builds the in-match player table, one row per entry of a PlayerTableMessage. Setting Packet
 * rebuilds the rows by cloning the hidden Example row. Update shows the table only while Tab is
 * held during a networked session, and scrolls it with the mouse wheel. OnEnable resets the scroll
 * and rebuilds the rows.
 */
using System;
using Assets.Code.Generic;
using Steamworks;
using UnityEngine;

namespace Assets.Code.GameLogic.UI.Dialogues
{
	public class MultiplayerTable : Monosingleton<MultiplayerTable>
	{
		public MultiplayerTableUnit Example;
		public Transform container;
		/// <summary>
		/// Target vertical offset of the container. The mouse wheel adds to it, and the container
		/// eases toward it.
		/// </summary>
		private float scroll;
		private PlayerTableMessage _packet;

		public PlayerTableMessage Packet
		{
			get
			{
				return _packet;
			}
			set
			{
				_packet = value;
				Refresh ();
			}
		}

		private void Update()
		{
			if (Application.isPlaying) {
				bool flag = Input.GetKey (KeyCode.Tab);
				if (!CustomNetworkManager.IsServer && !CustomNetworkManager.IsClient) {
					flag = false;
				}
				// The first child holds the visible table. Toggling it, rather than this object,
				// keeps Update running so Tab is still polled.
				transform.GetChild (0).gameObject.SetActive (flag);
				scroll += Input.mouseScrollDelta.y * 2;
				// Each frame closes a Time.deltaTime * 5 fraction of the gap. At 60 fps that is
				// about 8% per frame, which gives a smooth glide instead of a jump.
				container.transform.localPosition = Vector3.Lerp (container.transform.localPosition, Vector3.up * scroll, Time.deltaTime * 5);
			}
		}

		private void Refresh()
		{
			// Unity's Destroy takes effect at the end of the frame, so childCount and the indices
			// stay stable during this loop. The Example template is kept because it is the source
			// for every clone.
			for (int i = 0; i < container.childCount; i++) {
				GameObject gameObject = container.GetChild (i).gameObject;
				if (gameObject != Example.gameObject) {
					Destroy (gameObject);
				}
			}
			float num = 0f;
			if (Packet != null) {
				// Names, Fish, Levels and Pings are read with the same index, so every array must
				// be at least as long as Names.
				for (int j = 0; j < Packet.Names.Length; j++) {
					MultiplayerTableUnit component = ((GameObject)Instantiate (Example.gameObject)).GetComponent<MultiplayerTableUnit> ();
					component.Name.text = Packet.Names [j];
					component.Fish.text = Packet.Fish [j];
					// A level of zero or below is shown as "-". For example, 3 is shown as "3".
					component.Level.text = ((Packet.Levels [j] > 0) ? string.Empty + Packet.Levels [j] : "-");
					component.Ping.text = string.Empty + Packet.Pings [j];
					component.gameObject.SetActive (true);
					component.transform.parent = Example.transform.parent;
					// Rows stack downward 1.1 units apart. The third row (j = 2) sits 2.2 units
					// below the template.
					component.transform.localPosition = Example.transform.localPosition + Vector3.down * num;
					// Highlights the row whose name matches the local Steam persona name.
					if (Packet.Names [j].Equals (SteamFriends.GetPersonaName ())) {
						component.sprite.gameObject.SetActive (true);
					}
					num += 1.1f;
				}
			}
		}

		private void OnEnable()
		{
			scroll = 0f;
			container.transform.localPosition = Vector3.zero;
			// The template stays hidden. Clones are activated one by one in Refresh.
			Example.gameObject.SetActive (false);
			Refresh ();
		}
	}
}

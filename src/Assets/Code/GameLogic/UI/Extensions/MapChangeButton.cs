/*
 * Cycles a map choice through SceneNames on each click, shows the matching SceneNamesVisual entry
 * and stores the chosen scene name in the ServerSettings Map entry. SceneNamesVisual needs at
 * least as many entries as SceneNames.
 */
using UnityEngine;

namespace Assets.Code.GameLogic.UI.Extensions
{
	public class MapChangeButton : MonoBehaviour {

		int ptr = 0;

		public string[] SceneNames = new string[]{"Alpha map"};
		public string[] SceneNamesVisual = new string[]{"Alpha map"};

		void Start() {
			GetComponent<tk2dUIItem>().OnClick += Click;

			// IndexOf gives -1 when the saved map is not in SceneNames, and the check below turns
			// that into 0.
			ptr = System.Array.IndexOf(SceneNames, GameLogic.UI.Server.ServerSettings.Instance[GameLogic.UI.Server.ServerSettings.S.Map]);

			if(ptr >= SceneNames.Length || ptr < 0)
				ptr = 0;

			GetComponent<tk2dTextMesh>().text = SceneNamesVisual[ptr];
			GameLogic.UI.Server.ServerSettings.Instance[GameLogic.UI.Server.ServerSettings.S.Map] = SceneNames[ptr];
		}

		void Click()
		{
			ptr++;
			if(ptr >= SceneNames.Length)
				ptr = 0;
			GetComponent<tk2dTextMesh>().text = SceneNamesVisual[ptr];

			GameLogic.UI.Server.ServerSettings.Instance[GameLogic.UI.Server.ServerSettings.S.Map] = SceneNames[ptr];
		}

	}
}

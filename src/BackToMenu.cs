/*
 * Leaves a match and returns to the main menu.
 */
using Assets.Code.Generic;
using Assets.Code.GameLogic;
using Assets.Code.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class BackToMenu : MonoBehaviour
{
	private void Click()
	{
		// On a host both branches run. The client connection is dropped first, then the server
		// objects are cleared and the server shut down.
		if (CustomNetworkManager.IsClient) {
			CustomNetworkManager.LocalClientToServerConnection.Disconnect ();
		}
		if (CustomNetworkManager.IsServer) {
			ClientScene.DestroyAllClientObjects ();
			NetworkServer.Shutdown ();
		}
		SceneManager.LoadSceneAsync ("MainMenu");
		// The in-game camera is destroyed. A listener is then added to the UI camera so the scene
		// keeps an AudioListener while the menu loads.
		Destroy (Monosingleton<InGameCamera>.Instance.gameObject);
		Monosingleton<UICamera>.Instance.gameObject.AddComponent<AudioListener> ();
	}
}

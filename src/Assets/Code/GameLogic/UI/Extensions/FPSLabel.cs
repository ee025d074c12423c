/*
 * Shows the frame rate, and the ping while a network client is active. It follows the DISPLAY_FPS
 * graphics setting at startup and on every change.
 */
using Assets.Code.GameLogic.UI.Settings;
using UnityEngine;
using UnityEngine.Networking;
using Graphics = Assets.Code.GameLogic.UI.Settings.Graphics;

namespace Assets.Code.GameLogic.UI.Extensions
{
	public class FPSLabel : MonoBehaviour
	{
		private float frameCount;
		private float dt;
		private tk2dTextMesh TextMesh;
		private float deltaTime;
		private float fps;
		private float updateRate = 1f;

		private void Awake()
		{
			TextMesh = GetComponent<tk2dTextMesh> ();
			// The setting is stored as a float, and values above 0.5 count as on.
			gameObject.SetActive (Graphics.Get (Graphics.Setting.DISPLAY_FPS) > 0.5f);
			// Stays subscribed while the object is inactive, so toggling the setting can
			// reactivate it. It unsubscribes in OnDestroy.
			Graphics.OnChange += OnChange;
		}

		private void OnChange(Graphics.Setting setting, float f)
		{
			if (setting == Graphics.Setting.DISPLAY_FPS) {
				gameObject.SetActive (f > 0.5f);
			}
		}

		private void OnDestroy()
		{
			Graphics.OnChange -= OnChange;
		}

		private void Update()
		{
			frameCount += 1f;
			dt += Time.unscaledDeltaTime;
			if (dt > 1.0 / updateRate) {
				fps = frameCount / dt;
				frameCount = 0f;
				dt -= 1f / updateRate;
			}
			// Adding the frame time and halving keeps a running average that weights each older
			// frame half as much. At a steady 0.02 s per frame it settles at 0.02, which gives
			// 50.0 fps.
			deltaTime += Time.unscaledDeltaTime;
			deltaTime /= 2f;
			fps = 1f / deltaTime;
			tk2dTextMesh textMesh = TextMesh;
			float f = fps;
			// The ping is appended on a new line only when NetworkClient.active is true.
			textMesh.text = f.ToString ("0.0") + ((!NetworkClient.active) ? string.Empty : ("\nPing:" + CustomNetworkManager.Instance.LocalClientToServerPing));
		}
	}
}

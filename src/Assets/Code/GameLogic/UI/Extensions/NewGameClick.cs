/*
 * Starts single-player play by loading the scene named in the shared static SinglePlayerScenename,
 * which NewMapSelect tiles set when clicked.
 */
using UnityEngine;
using Assets.Code.UI;
using Assets.Code.GameLogic.Audio;
using Assets.Code.Generic;
using Assets.Code.GameLogic.UI.Settings;

namespace Assets.Code.GameLogic.UI.Extensions
{
	public class NewGameClick : MonoBehaviour {
		public bool StartTutorial = false;
		
		public static string SinglePlayerScenename = string.Empty;
		
		void StartGame()
		{
			StartGameStatic();
		}
		public static void StartGameStatic()
		{
			// Halloween mode forces the Halloween map and starts its music; otherwise a leftover
			// Halloween choice falls back to the plain "Beta map".
			if(Gameplay.GM == Gameplay.Mode.Halloween)
			{
				Assets.Code.Generic.Monosingleton<Audiomanager>.Instance.Music.Play("Halloween", 4, true);
				SinglePlayerScenename = "Beta map-halloween";
			}
			else if(SinglePlayerScenename == "Beta map-halloween")
			{
				SinglePlayerScenename = "Beta map";
			}
			
			LoadingScreen.Load(SinglePlayerScenename, delegate {
				
				if(Monosingleton<UICamera>.Instance.GetComponent<AudioListener>() != null) 
					Destroy(Monosingleton<UICamera>.Instance.GetComponent<AudioListener>());
			});
		}
	}
}

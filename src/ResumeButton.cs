/*
 * Component whose private Resume method calls Turn(true) on the PlaytimeMenu singleton.
 */
using UnityEngine;

public class ResumeButton : MonoBehaviour {
	
	private void Resume()
	{
		Assets.Code.UI.PlaytimeMenu.Instance.Turn(true);
	}
}

/*
 * Opens the configured url through Application.OpenURL on an OnClick message.
 */
using UnityEngine;

public class LinkButton : MonoBehaviour {

	public string url;

	private void OnClick()
	{
		Application.OpenURL(url);
	}
}

/*
 * Polls Steam about once a second for the current player count and shows it in the tk2dTextMesh on
 * the same GameObject; OnEnable creates the call-result holder, Update sends the request, and the
 * callback writes the text.
 */
using UnityEngine;
using Steamworks;

public class PlayersIngame : MonoBehaviour {
	
	private Steamworks.CallResult<Steamworks.NumberOfCurrentPlayers_t> m_NumberOfCurrentPlayers;
	
	void OnEnable()
	{
		if(SteamManager.Initialized) 
		{
			m_NumberOfCurrentPlayers = Steamworks.CallResult<Steamworks.NumberOfCurrentPlayers_t>.Create(OnNumberOfCurrentPlayers);
		}
	}

	float _updateTime = 0;
	void Update()
	{
		_updateTime += Time.deltaTime;

		// If Steam was not ready at OnEnable the holder stays null and no request is sent; the
		// timer resets only when one is.
		if(_updateTime > 1 && SteamManager.Initialized && m_NumberOfCurrentPlayers != null)
		{
			_updateTime = 0;
			SteamAPICall_t hSteamAPICall = SteamUserStats.GetNumberOfCurrentPlayers();
			m_NumberOfCurrentPlayers.Set(hSteamAPICall, null);
		}
	}
	void OnNumberOfCurrentPlayers(Steamworks.NumberOfCurrentPlayers_t pCallback, bool bIOFailure) 
	{
		
		// Any m_bSuccess value other than 1, or an IO failure, shows "Error" instead of a count.
		if(pCallback.m_bSuccess != 1 || bIOFailure) 
		{
			GetComponent<tk2dTextMesh>().text = "Error";
			return;
		}
		
		GetComponent<tk2dTextMesh>().text = pCallback.m_cPlayers + " players online";
	} 
}

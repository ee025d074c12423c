/*
 * Holds menu button actions: opening the server list or server creator once the NAT facilitator is
 * connected, saving and applying server settings, hosting, returning to the main menu, quitting
 * and changing SpookingControler.SpookAmount. Connection waits go through
 * IsConnectedToFacilitatorCheck, which runs its polling coroutine on the ServerSettings instance
 * rather than on this button.
 */
using System;
using UnityEngine;
using System.Collections;
using NATTraversal;
using Steamworks;
using UnityEngine.UI;
using Assets.Code.GameLogic;
using Assets.Code.GameLogic.UI.Server;
using Assets.Code.UI;
using Assets.Code.Generic;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.UI.Extensions;
using Assets.Code.Libaries.Generic;
using Assets.Code.Scripts.misc;
using Pathfinding.Legacy;
using Assets.Code;

public class MiscButton : MonoBehaviour {
	
	private void OpenOnlineServerList()
	{
		var nathelper = ServerSettings.Instance.GetComponentInChildren<NATHelper>();

		// When not connected, NAT discovery and the facilitator connection start and a wait
		// dialogue opens; when already connected, the check below runs the action at once.
		if(!nathelper.isConnectedToFacilitator)
		{
			nathelper.findNatDevice(null);
			StartCoroutine(nathelper.connectToNATFacilitator());
			
			UnityEngine.Networking.NetworkTransport.Init();
			Dialogue.ShowWait("Connecting to Facilitator...");  
		}


		IsConnectedToFacilitatorCheck(()=>
		{
			Dialogue.ShowServerList();
		});
	}
	
	private void OpenServerCreator()
	{
		// Same connect-then-wait flow as OpenOnlineServerList, ending in the create dialogue
		// instead.
		NATHelper nathelper = ServerSettings.Instance.GetComponentInChildren<NATHelper>();
		
		if(!nathelper.isConnectedToFacilitator)
		{
			nathelper.findNatDevice(null);
			StartCoroutine(nathelper.connectToNATFacilitator());

			UnityEngine.Networking.NetworkTransport.Init();
			Dialogue.ShowWait("Connecting to Facilitator...");  
		}


		IsConnectedToFacilitatorCheck(()=>
		{
			Dialogue.ShowCreateDialogue();
		});
	}
	
	static System.Collections.IEnumerator Delay(Action a, float t)
	{
		yield return new WaitForSeconds(t);
		if(a != null)
			a.Invoke();
	}
	/// <summary>
	/// Reschedules itself through Delay every 0.1 seconds until the facilitator reports connected,
	/// then closes all dialogues, including the wait dialogue, and runs after. Polling goes on for
	/// as long as the flag stays false.
	/// </summary>
	public static void IsConnectedToFacilitatorCheck(Action after)
	{
		NATHelper nathelper = ServerSettings.Instance.GetComponentInChildren<NATHelper>();

		if(!nathelper.isConnectedToFacilitator)
		{
			ServerSettings.Instance.StartCoroutine(Delay(()=>{IsConnectedToFacilitatorCheck(after);}, 0.1f));
		}
		else
		{
			Dialogue.CloseAll();
			if(after != null)
				after();
		}
	}
	
	private void ShowServerSettings()
	{
		Dialogue.ShowServerSettings();
	}
	private void SaveServerSettings()
	{
		ServerSettings.Instance.SaveToFile();
		CustomNetworkManager.Instance.OnChangeServerSentings();
		Dialogue.CloseAll();
	}
	private void ExitToDesktop()
	{
		if(CustomNetworkManager.IsClient) 
			CustomNetworkManager.LocalClientToServerConnection.Disconnect(); 
		if(CustomNetworkManager.IsServer)
			UnityEngine.Networking.NetworkServer.Shutdown();


		Application.Quit();
	}
	private void OpenMainMenu()
	{
		// Clears the fish selection, drops any client connection or running server, restores
		// timeScale to 1, disables spectating, then loads MainMenu and destroys the player object
		// once it has loaded.
		FishSelectButton.CurrentlySelectedLivingEntity = null;
		if(CustomNetworkManager.IsClient) 
			CustomNetworkManager.LocalClientToServerConnection.Disconnect(); 
		if(CustomNetworkManager.IsServer)
			UnityEngine.Networking.NetworkServer.Shutdown();

		Time.timeScale = 1f;
			
		if(Monosingleton<InGameCamera>.Exists)
		{
			SpectateController state = Monosingleton<InGameCamera>.Instance.GetComponent<SpectateController>();
			if(state)
				state.enabled = false;
		}
		LoadingScreen.Load("MainMenu", ()=>{ 
			if(PlayerController.Instance != null) 
				Destroy(PlayerController.Instance.gameObject);

		});

	}
	
	private void StartNewServerUnity()
	{
		Dialogue.CloseAll();
		
		ServerSettings.Instance.SaveToFile();

		// Hosts under the server name with '#' turned into spaces and a player cap of MaxPlayers
		// times 32 cast to uint, so a stored 0.5 gives 16. The map is loaded afterwards and the
		// server settings dialogue opens.
		CustomNetworkManager.Instance.CustomHost(ServerSettings.Instance[ServerSettings.S.ServerName].Replace('#', ' '),
		                      (uint)(ServerSettings.Instance[ServerSettings.F.MaxPlayers] * 32f), 
		                      ServerSettings.Instance[ServerSettings.S.Map],
		                      Gameplay.Instance.GameMode,
		                      ServerSettings.Instance[ServerSettings.S.Password]);

		LoadingScreen.Load(ServerSettings.Instance[ServerSettings.S.Map], delegate {
			if(UICamera.Instance.GetComponent<AudioListener>() != null) 
				Destroy(UICamera.Instance.GetComponent<AudioListener>());

			ServerSettingsButton.Instance.gameObject.SetActive(true);
			Dialogue.ShowServerSettings();	
		});
	}
	
	/// <summary>
	/// Like StartNewServerUnity, but loads the map without calling CustomHost.
	/// </summary>
	private void StartNewServer()
	{
		Dialogue.CloseAll();
		
		ServerSettings.Instance.SaveToFile();

		LoadingScreen.Load(ServerSettings.Instance[ServerSettings.S.Map], delegate {
			if(UICamera.Instance.GetComponent<AudioListener>() != null) 
				Destroy(UICamera.Instance.GetComponent<AudioListener>());

			ServerSettingsButton.Instance.gameObject.SetActive(true);

			Dialogue.ShowServerSettings();
		});
	}
	private void SpookUp()
	{
		// Each click moves SpookAmount by 10, with no bounds applied here.
		SpookingControler.SpookAmount+=10;
	}
	private void SpookDown()
	{
		SpookingControler.SpookAmount-=10;
	}
}

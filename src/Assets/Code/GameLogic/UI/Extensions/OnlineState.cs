/*
 * On start, gets a Steam auth session ticket and begins an auth session with it for the user's own
 * Steam ID, logging both results. It then asks Steam whether that user holds a license for the
 * app, and shows a fatal dialogue when the user has no license or could not be authorized.
 */
using UnityEngine;
using Steamworks;
using UnityEngine.UI;
using Assets.Code.UI;
using Assets.Code.Generic;

namespace Assets.Code.GameLogic.UI.Extensions
{
	public class OnlineState : MonoBehaviour {
		
		void Start()
		{
			// Cache the GetAuthSessionTicket to be consumed by the entity that hosts the server authority
			var pTicket = new byte[512];
			uint pcbTicket; 
			var hAuthTicket = SteamUser.GetAuthSessionTicket( pTicket, 512 , out pcbTicket );
			Debug.Log("SteamUser.GetAuthSessionTicket(Ticket, 64, out pcbTicket) - " + hAuthTicket + " -- " + pcbTicket );
			SteamUser.EndAuthSession(SteamUser.GetSteamID());

			// pcbTicket holds the ticket's real byte length, and that length is passed on, not the
			// 512-byte buffer size.
			if( hAuthTicket != HAuthTicket.Invalid && pcbTicket != 0 )
			{
				// Authenticate the user with the SteamBackend servers
				var pSteamIDBackend = SteamUser.GetSteamID();
				EBeginAuthSessionResult res = SteamUser.BeginAuthSession( pTicket, (int)pcbTicket , pSteamIDBackend);
				Debug.Log("SteamUser.BeginAuthSession(m_Ticket, " + (int)pcbTicket + ", " + pSteamIDBackend + ") - " + res);
			}
			else
				Debug.Log( "Call GetAuthSessionTicket first!" );

			// Check if the user owns the game
			var user = SteamUser.GetSteamID();
			var rrightsResponse = SteamUser.UserHasLicenseForApp(user, AppId_t.FeedAndGrowFish);
			SteamUser.EndAuthSession(SteamUser.GetSteamID());
			if(rrightsResponse == EUserHasLicenseForAppResult.k_EUserHasLicenseResultDoesNotHaveLicense) {
				Dialogue.ShowFatal("You don't have rights to play this game");
			}
			if(rrightsResponse == EUserHasLicenseForAppResult.k_EUserHasLicenseResultNoAuth) {
				Dialogue.ShowFatal("Could not authorize you with Steam servers.");
			}
		}
	}
}

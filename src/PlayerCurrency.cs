using Assets.Code.UI;
using UnityEngine;
using UnityEngine.Networking;

public static class PlayerCurrency
{
    public static bool CheatsAllowed { get; set; }

    public static bool UsedCheat { get; set; }

    public static float CandyAmount { get; set; }

    private static float _onlineAmount;

    // Single player keeps the coins of each map in PlayerPrefs; a multiplayer session counts its own.
    public static float Amount
    {
        get { return Online ? _onlineAmount : Coins(LoadingScreen.SceneName); }
        set
        {
            if (Online) _onlineAmount = value;
            else PlayerPrefs.SetFloat(Key(LoadingScreen.SceneName), value);
        }
    }

    public static float RiverCoins
    {
        get { return Coins("River map"); }
    }

    public static float SwampCoins
    {
        get { return Coins("Beta map"); }
    }

    public static float CoralReefCoins
    {
        get { return Coins("Alpha map"); }
    }

    public static float PrehistoricCoins
    {
        get { return Coins("Great map"); }
    }

    private static bool Online
    {
        get { return NetworkServer.active || NetworkClient.active; }
    }

    private static float Coins(string map)
    {
        return PlayerPrefs.GetFloat(Key(map));
    }

    private static string Key(string map)
    {
        return "Currency/" + map;
    }
}

using UnityEngine;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Things.Foods;
using Assets.Code.GameLogic.Things.SwimPaths;
using Assets.Code.Managers;
using Assets.Code.Things;
using RootMotion.FinalIK;
using Assets.Code.UI.InGameHud;
using Assets.Code.Managers.LevelLoading;
using UnityEngine.Networking;
using Assets.Code.Things.SpecialFishes.Clownfish;

public class Clownfish : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}
}

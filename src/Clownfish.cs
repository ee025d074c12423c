using UnityEngine;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Things.Foods;
using Assets.Code.Things;
using RootMotion.FinalIK;
using UnityEngine.Networking;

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

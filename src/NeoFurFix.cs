/*
 * Waits until the InGameCamera singleton exists, gives its camera to this object's NeoFurAsset,
 * then removes itself so this happens once.
 */
using Assets.Code.Generic;
using Assets.Code.GameLogic;
using NeoFurUnityPlugin;
using UnityEngine;

public class NeoFurFix : MonoBehaviour
{
    NeoFurAsset component;
    void Start () 
    {
        component = GetComponent<NeoFurAsset>();
    }
	
	void Update () 
    {
        if(Monosingleton<InGameCamera>.Exists)
        {
            component.data.sceneCamera = Monosingleton<InGameCamera>.Instance.camera;
            Destroy(this);
        }
    }
}

// Stands in for NeoFur's NeoFurAsset: holds the fur data the game sets; no fur is drawn.
using System;
using UnityEngine;

namespace NeoFurUnityPlugin
{
    public class NeoFurAsset : MonoBehaviour
    {
        public NeoFurAssetData data = new NeoFurAssetData();
    }

    [Serializable]
    public class NeoFurAssetData
    {
        public Camera sceneCamera;
    }
}

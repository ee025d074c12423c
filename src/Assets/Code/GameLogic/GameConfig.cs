using Assets.Code.GameLogic.UI;
using UnityEngine;

namespace Assets.Code.GameLogic
{
    public class GameConfig : AutoSerializedAsset<GameConfig>
    {
        public float HungerDamage = 0.1f;
        public float HungerSpeed = 1f;
        public float HatchDelay = 30f;
        public float HatchSpeed = 0.5f;

        public ABuff HealingBuff;
        public ABuff DigestBuff;
        public ABuff CollisionStunBuff;
        public ABuff WoundedBuff;

        public MyTask.GameTask HatchTask;

        public LayerMask BlockVisionLayerMask;
        public LayerMask BlockVisionLayerMaskEscape;
        public LayerMask GroundLayers;

        public PhysicMaterial TerrainMaterial;
        public PhysicMaterial WoodColliderMaterial;
        public PhysicMaterial CoralColliderMaterial;
        public PhysicMaterial GroundColliderMaterial;
        public PhysicMaterial SandColliderMaterial;

        public static int GroundLayerMask
        {
            get { return Asset.GroundLayers; }
        }
    }
}

using System.Collections.Generic;
using Assets.Code.GameLogic;
using UnityEngine;

namespace Assets.Code.Shaders
{
    public class RenderAfterImageEffects : MonoBehaviour
    {
        public static readonly Dictionary<int, RenderAfterImageEffects> Alls = new Dictionary<int, RenderAfterImageEffects>();

        public Material Material;

        private Renderer _renderer;

        private void OnEnable()
        {
            _renderer = GetComponent<Renderer>();
            Alls[GetInstanceID()] = this;
            DoIt();
        }

        private void OnDisable()
        {
            Alls.Remove(GetInstanceID());
        }

        public void DoIt()
        {
            if (_renderer == null || InGameCamera.CommandBufferAfterImageEffects == null)
                return;
            InGameCamera.CommandBufferAfterImageEffects.DrawRenderer(_renderer, Material != null ? Material : _renderer.sharedMaterial);
        }
    }
}

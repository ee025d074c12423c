/*
 * Starts a shader-driven hide cycle on a mollusk's meshes by writing the start time and phase
 * durations into a MaterialPropertyBlock on each renderer. CanHideNextTime blocks new requests
 * until HiddenFor − UnhideFor after the previous start. MolluskSpawner calls HideNow with a
 * per-mollusk delay.
 */
using Assets.Code.GameLogic.UI.Settings;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.GameLogic.Things
{
    [ExecuteInEditMode]
    public class Mollusk : MonoBehaviour
    {
        public MolluskSpawner spawner;
        [Range(10, 30)]
        public float HiddenFor = 10;
        [Range(1, 9)]
        public float UnhideFor = 3;
        [Range(1, 5)]
        public float InhideFor = 2;
        public bool DebugHide;

        [SerializeField]
        private MeshRenderer[] renderers;

        public Vector3 OffsetVector;
        float CanHideNextTime;

        public void HideNow(float offset)
        {
            float Now = Time.timeSinceLevelLoad;
            // A request during the cooldown zeroes offset, so the next check fails. Example: Now
            // 5, CanHideNextTime 8 and offset 0.5 do nothing.
            if (Now + offset < CanHideNextTime && Now < CanHideNextTime) offset = 0;
            if (Now + offset > CanHideNextTime)
            {
                // Example: Now 10, offset 0.5, HiddenFor 10 and UnhideFor 3 allow the next hide at
                // 17.5.
                CanHideNextTime = Now + offset + HiddenFor - UnhideFor;
                var p = new MaterialPropertyBlock();
                p.SetFloat("_HideTime", Now + offset);
                p.SetFloat("_HiddenFor", HiddenFor);
                p.SetFloat("_UnhideFor", UnhideFor);
                p.SetFloat("_InhideFor", InhideFor);
                for (int i = 0; i < renderers.Length; i++)
                {
                    renderers[i].SetPropertyBlock(p);
                }
            }
        }
    }
}

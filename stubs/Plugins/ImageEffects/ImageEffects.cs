// Stands in for Unity's Standard Assets image effects: components that hold the settings the game sets; nothing is rendered.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class GlobalFog : MonoBehaviour
    {
    }

    public class Bloom : MonoBehaviour
    {
    }

    public class ScreenSpaceAmbientOcclusion : MonoBehaviour
    {
    }

    public class VignetteAndChromaticAberration : MonoBehaviour
    {
    }

    public class DepthOfField : MonoBehaviour
    {
        public float focalLength = 10f;
        public float aperture = 0.5f;
        public Transform focalTransform;
    }

    public class Fisheye : MonoBehaviour
    {
        public float strengthX = 0.05f;
        public float strengthY = 0.05f;
    }
}

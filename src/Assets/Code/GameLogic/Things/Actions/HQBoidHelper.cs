/*
 * Builds a fixed table of 64 unit directions spread evenly over a sphere, using a golden-ratio
 * spiral. z = 1 − 2t steps evenly from 1 (i = 0 gives (0, 0, 1)) down to −0.96875, while each step
 * turns by the golden angle around the axis.
 */
using UnityEngine;

namespace Assets.Code.GameLogic.Things.Actions
{
    public static class HQBoidHelper
    {
        const int numViewDirections = 64;

        public static readonly Vector3[] directions;

        static HQBoidHelper()
        {
            directions = new Vector3[HQBoidHelper.numViewDirections];

            float goldenRatio = (1 + Mathf.Sqrt(5)) / 2;
            float angleIncrement = Mathf.PI * 2 * goldenRatio;

            for (int i = 0; i < numViewDirections; i++)
            {
                float t = (float)i / numViewDirections;
                float inclination = Mathf.Acos(1 - 2 * t);
                float azimuth = angleIncrement * i;

                float x = Mathf.Sin(inclination) * Mathf.Cos(azimuth);
                float y = Mathf.Sin(inclination) * Mathf.Sin(azimuth);
                float z = Mathf.Cos(inclination);
                directions[i] = new Vector3(x, y, z);
            }

        }
    }
}

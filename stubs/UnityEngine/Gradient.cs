// Stand-in for UnityEngine.Gradient, GradientColorKey and GradientAlphaKey: colour and alpha keys blended linearly.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            if (colorKeys != null && colorKeys.Length > 0)
            {
                GradientColorKey[] k = (GradientColorKey[])colorKeys.Clone();
                Array.Sort(k, (a, b) => a.time.CompareTo(b.time));
                int i = Segment(time, k.Length, j => k[j].time, out float t);
                c = Color.Lerp(k[i].color, k[Math.Min(i + 1, k.Length - 1)].color, t);
            }
            if (alphaKeys != null && alphaKeys.Length > 0)
            {
                GradientAlphaKey[] k = (GradientAlphaKey[])alphaKeys.Clone();
                Array.Sort(k, (a, b) => a.time.CompareTo(b.time));
                int i = Segment(time, k.Length, j => k[j].time, out float t);
                c.a = Mathf.Lerp(k[i].alpha, k[Math.Min(i + 1, k.Length - 1)].alpha, t);
            }
            return c;
        }

        private static int Segment(float time, int count, Func<int, float> timeAt, out float t)
        {
            t = 0f;
            if (time <= timeAt(0))
            {
                return 0;
            }
            for (int i = 0; i < count - 1; i++)
            {
                float t0 = timeAt(i);
                float t1 = timeAt(i + 1);
                if (time <= t1)
                {
                    t = t1 > t0 ? (time - t0) / (t1 - t0) : 1f;
                    return i;
                }
            }
            return count - 1;
        }
    }
}

// Stands in for DigitalSalmon.Animations: the easing curves behind Ease.
namespace DigitalSalmon.Animations
{
    internal static class EaseCurves
    {
        public static float Evaluate(EaseType type, float t)
        {
            if (t <= 0f)
            {
                return 0f;
            }
            if (t >= 1f)
            {
                return 1f;
            }
            // EaseType.InOut: quadratic in, quadratic out.
            return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
        }
    }
}

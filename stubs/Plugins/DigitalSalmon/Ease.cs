// Stands in for DigitalSalmon's Ease tweens: coroutines that step a value from start to target over time.
using System;
using System.Collections;
using DigitalSalmon.Animations;
using UnityEngine;

public enum EaseType
{
    InOut
}

public static class Ease
{
    public static IEnumerator _Vector3(Vector3 from, Vector3 to, float duration, EaseType type, Action<Vector3> step, Action end = null)
    {
        return Run(duration, type, t => step(Vector3.Lerp(from, to, t)), () => step(to), end);
    }

    public static IEnumerator _Colors(Color from, Color to, float duration, EaseType type, Action<Color> step, Action end = null)
    {
        return Run(duration, type, t => step(Color.Lerp(from, to, t)), () => step(to), end);
    }

    private static IEnumerator Run(float duration, EaseType type, Action<float> step, Action last, Action end)
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            step(EaseCurves.Evaluate(type, elapsed / duration));
            yield return null;
            elapsed += Time.deltaTime;
        }
        last();
        if (end != null)
        {
            end();
        }
    }
}

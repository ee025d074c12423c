// Stands in for DigitalSalmon's HarmonicMotion: a damped spring stepped over Time.deltaTime in closed form.
using System;
using UnityEngine;

namespace DigitalSalmon
{
    public static class HarmonicMotion
    {
        public class DampenedSpringMotionParams
        {
            public float DampingRatio;
            public float AngularFrequency;

            private float _deltaTime = -1f;
            private float _posPos, _posVel, _velPos, _velVel;

            // New offset = posPos * offset + posVel * velocity; new velocity = velPos * offset + velVel * velocity.
            internal void Step(ref float offset, ref float velocity, float deltaTime)
            {
                if (deltaTime != _deltaTime)
                {
                    Compute(deltaTime);
                }
                float y = offset;
                float v = velocity;
                offset = _posPos * y + _posVel * v;
                velocity = _velPos * y + _velVel * v;
            }

            private void Compute(float t)
            {
                _deltaTime = t;
                double zeta = Math.Max(0f, DampingRatio);
                double w = AngularFrequency;
                if (w < 1e-4)
                {
                    _posPos = 1f; _posVel = t; _velPos = 0f; _velVel = 1f;
                    return;
                }
                if (zeta > 1.0 + 1e-4)
                {
                    // Over-damped: y = c1 e^(r1 t) + c2 e^(r2 t), c1 = (v0 - r2 y0) / (r1 - r2), c2 = y0 - c1.
                    double root = w * Math.Sqrt(zeta * zeta - 1.0);
                    double r1 = -zeta * w + root;
                    double r2 = -zeta * w - root;
                    double e1 = Math.Exp(r1 * t);
                    double e2 = Math.Exp(r2 * t);
                    double inv = 1.0 / (r1 - r2);
                    _posPos = (float)((-r2 * e1 + r1 * e2) * inv);
                    _posVel = (float)((e1 - e2) * inv);
                    _velPos = (float)((-r1 * r2 * e1 + r1 * r2 * e2) * inv);
                    _velVel = (float)((r1 * e1 - r2 * e2) * inv);
                }
                else if (zeta < 1.0 - 1e-4)
                {
                    // Under-damped: y = e^(-a t) (y0 cos(wd t) + (v0 + a y0) / wd sin(wd t)).
                    double a = zeta * w;
                    double wd = w * Math.Sqrt(1.0 - zeta * zeta);
                    double e = Math.Exp(-a * t);
                    double c = Math.Cos(wd * t);
                    double s = Math.Sin(wd * t);
                    _posPos = (float)(e * (c + a / wd * s));
                    _posVel = (float)(e * s / wd);
                    _velPos = (float)(-e * w * w / wd * s);
                    _velVel = (float)(e * (c - a / wd * s));
                }
                else
                {
                    // Critically damped: y = (y0 + (v0 + w y0) t) e^(-w t).
                    double e = Math.Exp(-w * t);
                    _posPos = (float)(e * (1.0 + w * t));
                    _posVel = (float)(e * t);
                    _velPos = (float)(-e * w * w * t);
                    _velVel = (float)(e * (1.0 - w * t));
                }
            }
        }

        public static DampenedSpringMotionParams CalcDampedSpringMotionParams(float dampingRatio, float angularFrequency)
        {
            return new DampenedSpringMotionParams { DampingRatio = dampingRatio, AngularFrequency = angularFrequency };
        }

        public static void Calculate(ref float value, ref float velocity, float target, DampenedSpringMotionParams motionParams)
        {
            float offset = value - target;
            motionParams.Step(ref offset, ref velocity, Time.deltaTime);
            value = target + offset;
        }

        public static void Calculate(ref Vector3 value, ref Vector3 velocity, Vector3 target, DampenedSpringMotionParams motionParams)
        {
            float x = value.x, y = value.y, z = value.z;
            float vx = velocity.x, vy = velocity.y, vz = velocity.z;
            Calculate(ref x, ref vx, target.x, motionParams);
            Calculate(ref y, ref vy, target.y, motionParams);
            Calculate(ref z, ref vz, target.z, motionParams);
            value = new Vector3(x, y, z);
            velocity = new Vector3(vx, vy, vz);
        }
    }
}

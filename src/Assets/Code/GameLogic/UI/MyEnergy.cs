/*
 * Drives the energy bar, the survival-mode hunger and condition gauges, and the low-oxygen warning
 * for the player's living entity. Energy sets the tiled sprite's width as a fraction of the width
 * captured in Start. In survival, stomach fill and the static HealthCondition each set a shader
 * angle and a gradient color. Each also feeds a spring motion whose parameters are computed once
 * in Awake and shared statically. Because HealthCondition is static, other code such as the spawn
 * logic can refill it without a reference to this component.
 */
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.GameLogic.UI.Settings;
using DigitalSalmon;
using UnityEngine;
using Gameplay = Assets.Code.GameLogic.UI.Settings.Gameplay;

namespace Assets.Code.GameLogic.UI
{
    public class MyEnergy : MonoBehaviour
    {
        public tk2dTiledSprite tiled;

        public Gradient stomachGradient;
        public Gradient conditionGradient;
        public tk2dTextMesh label;
        public tk2dSprite Oxygen;
        public MeshRenderer HungerBar;
        public MeshRenderer ConditionBar;

        private static int _babies;
        private Vector2 maxTile;
        private Vector2 maxTileStomache;
        public static MyEnergy Instance;

        private float _hungerOverShoot = -90F;
        private float _hungerOverShootSpeed = -90F; //whatever it starts with, can be changed later

        private float _conditionOverShoot = -90F;
        private float _conditionOverShootSpeed = -90F; //whatever it starts with, can be changed later
        private static HarmonicMotion.DampenedSpringMotionParams _motionParams;

        private static float _healthCondition;
        /// <summary>
        /// Clamped to 0..1 on every write, so decrements below zero stop at 0.
        /// </summary>
        public static float HealthCondition
        {
            get { return _healthCondition; }
            set
            {
                _healthCondition = Mathf.Clamp01(value);
            }
        }

        void Awake()
        {
            Instance = this;
            _motionParams = HarmonicMotion.CalcDampedSpringMotionParams(0.25f, 15);
        }

        void Start()
        {
            maxTile = tiled.dimensions;
        }

        void Update()
        {
            if (PlayerController.Instance != null)
            {
                // Drains 1/600 per second while a PlayerController exists, so a full condition
                // empties in 600 seconds.
                HealthCondition -= Time.deltaTime / 600;
                var livingEntity = PlayerController.Instance.CurrentLivingEntity;

                // The gauges' parent is shown only in survival mode and only while a living entity
                // exists.
                HungerBar.transform.parent.gameObject.SetActive(Gameplay.Instance.GameMode == Gameplay.Mode.Survival && livingEntity);

                if (livingEntity != null)
                {

                    // Energy is treated as a fraction: 0.5 draws half of maxTile.x and labels 50.
                    tiled.dimensions = new Vector2(livingEntity.Energy * maxTile.x, maxTile.y);
                    label.text = "" + (int)(livingEntity.Energy * 100f);

                    if (Gameplay.Instance.GameMode == Gameplay.Mode.Survival)
                    {
                        // A fuller stomach gives a smaller angle: Stomach 1 maps to 0.94 and
                        // Stomach 0 to 3.14. The target 90 - Stomach*360 gives -90 for a half-full
                        // stomach.
                        HungerBar.material.SetFloat("_MaxAngle", Mathf.Lerp(0.94f, 3.14f, 1f - livingEntity.Stomach));
                        HungerBar.material.SetColor("_Color", stomachGradient.Evaluate(livingEntity.Stomach));
                        float target = 90f - (((float)livingEntity.Stomach) * 360f);
                        HarmonicMotion.Calculate(ref _hungerOverShoot, ref _hungerOverShootSpeed, target, _motionParams);

                        ConditionBar.material.SetFloat("_MaxAngle", Mathf.Lerp(0.94f, 3.14f, 1f - HealthCondition));
                        ConditionBar.material.SetColor("_Color", conditionGradient.Evaluate(HealthCondition));
                        float target2 = 90f - (((float)HealthCondition) * 360f);
                        HarmonicMotion.Calculate(ref _conditionOverShoot, ref _conditionOverShootSpeed, target2, _motionParams);
                    }

                    // The oxygen warning applies only to entities with an AirBreathing component.
                    AirBreathing breath = livingEntity.GetComponent<AirBreathing>();

                    if (breath != null)
                    {
                        if (breath.Oxygen < 0.5f)
                        {
                            Oxygen.gameObject.SetActive(true);
                            Oxygen.color = stomachGradient.Evaluate(breath.Oxygen);

                            // Base scale grows as oxygen drops, following 1/(2 - Oxygen): 0.25
                            // gives about 0.57. The cosine term adds a pulse of 0 to 0.2 whose
                            // speed rises as Oxygen nears zero.
                            Oxygen.transform.localScale = Vector3.one / (2 - breath.Oxygen) + (Vector3.one * (1 + Mathf.Cos(Time.time + Time.time / breath.Oxygen / 5)) * 0.1f);

                        }
                        else
                        {

                            // Above half oxygen the icon fades and shrinks each frame. It is
                            // deactivated once its alpha falls to 0.01 or below.
                            if (Oxygen.color.a > 0.01)
                            {
                                Oxygen.color = Color.Lerp(Oxygen.color, new Color(1, 1, 1, -1), Time.deltaTime);
                                Oxygen.transform.localScale = Vector3.Lerp(Oxygen.transform.localScale, Vector3.zero, Time.deltaTime);
                            }
                            else
                            {
                                Oxygen.gameObject.SetActive(false);
                            }
                        }
                    }
                    else
                    {
                        Oxygen.gameObject.SetActive(false);
                    }

                }
                else
                {
                    Oxygen.gameObject.SetActive(false);
                }
            }
        }
    }
}

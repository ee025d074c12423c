/*
 * Shows the player's survival time and, while Tab is held, extra stats of the current living
 * entity. root is shown only while a player entity exists. The timer accumulates only during that
 * time and resets to zero once the entity is gone.
 */
using Assets.Code.GameLogic.UI.Settings;
using UnityEngine;
using Gameplay = Assets.Code.GameLogic.UI.Settings.Gameplay;

namespace Assets.Code.GameLogic.UI
{
    public class MyCurrentStats : MonoBehaviour
    {
        public tk2dTextMesh  Scale;
        public tk2dTextMesh  DevourScale;
        public tk2dTextMesh  Damage;
        public tk2dTextMesh  TimeSurvived;
        private float   _currentSurvivalTime;
        public GameObject   root;
        public GameObject stars;
        public GameObject extended;
        public GameObject background;

        void Start()
        {
            if (Gameplay.Instance.GameMode != Gameplay.Mode.Survival)
            {
                // Stars are hidden in every mode except survival.
                stars.gameObject.SetActive(false);
            }
            bool b = PlayerController.Instance != null && PlayerController.Instance.CurrentLivingEntity != null;
            root.SetActive(b);
        }

        void Update()
        {
            bool b = PlayerController.Instance != null && PlayerController.Instance.CurrentLivingEntity != null;
            root.SetActive(b);
            if (b)
            {
                _currentSurvivalTime += Time.deltaTime;
                var livingEntity = PlayerController.Instance.CurrentLivingEntity;
                
                extended.gameObject.SetActive(Input.GetKey(KeyCode.Tab));

                // Formats the time as mm:ss, e.g. 125.4 s gives minute 2 and second 5, shown as
                // 02:05. Minutes past 99 just print more digits.
                int minute = (int)(_currentSurvivalTime / 60f);
                int second = (int)(_currentSurvivalTime % 60f);

                TimeSurvived.text = (minute < 10 ? "0" : string.Empty) + minute + ":" + (second < 10 ? "0" : string.Empty) + second;

                if (extended.activeSelf)
                {
                    // Values are percentages of scale, truncated toward zero. Devour scale also
                    // multiplies by EAT_SCALE and the entity's EatModifier.
                    Scale.text = string.Empty + (int)(livingEntity.Scale * 100);
                    DevourScale.text = string.Empty + (int)(livingEntity.Scale * 100 * LivingEntity.EAT_SCALE * livingEntity.EatModifier);
                    Damage.text = (LivingEntity.CalculateDamage(livingEntity.Scale) * 100 * livingEntity.DamageStat).ToString("F1");
                }
            }
            else
            {
                _currentSurvivalTime = 0;
            }
        }
    }
}

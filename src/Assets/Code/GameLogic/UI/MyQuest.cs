using Assets.Code.GameLogic.Things.Buffs;
using UnityEngine;

namespace Assets.Code.GameLogic.UI
{
    public class MyQuest : MonoBehaviour
    {
        public enum SurvivalQuestState
        {
            None,
            Love,
            GatherNutrients,
            LayEggs,
            Babies
        }

        public static int EggsInside;
        public static int EggsLaid;
        public static int TotalEggsLaid;
        public static int EggsHatched;
        public static int BabiesAlive;
        public static int BabiesEvolved;
        public static bool GatheredNutrients;

        public static MyQuest Instance;

        public tk2dTextMesh label;
        public NutrientGatheringDebuff NutrientDebuff;
        public float LayEggsDelay = 1f;

        public SurvivalQuestState _currentState = SurvivalQuestState.None;
        public float _layEggsDelay;
        public bool canLayEggs = true;
        private bool _gathering;

        public static bool CanMate
        {
            get { return EggsInside == 0 && !GatheredNutrients; }
        }

        public static void Reset()
        {
            EggsInside = 0;
            EggsLaid = 0;
            TotalEggsLaid = 0;
            EggsHatched = 0;
            BabiesAlive = 0;
            BabiesEvolved = 0;
            GatheredNutrients = false;
            if (Instance != null)
            {
                Instance._gathering = false;
                Instance.canLayEggs = true;
            }
        }

        void Awake()
        {
            Instance = this;
        }

        public void SetState(SurvivalQuestState state)
        {
            _currentState = state;
        }

        void Update()
        {
            _layEggsDelay = Mathf.Max(0, _layEggsDelay - Time.deltaTime);
            var pc = PlayerController.Instance;
            LivingEntity player = pc != null ? pc.CurrentLivingEntity : null;

            if (_currentState == SurvivalQuestState.GatherNutrients && player != null && !_gathering)
            {
                _gathering = true;
                player.BuffStack.Add(NutrientDebuff);
            }
            if (_gathering && player != null && !player.BuffStack.GetBuffs().ContainsKey(typeof(NutrientGatheringDebuff)))
            {
                _gathering = false;
                GatheredNutrients = true;
                canLayEggs = true;
                _layEggsDelay = LayEggsDelay;
            }
            if (GatheredNutrients && EggsInside == 0)
            {
                GatheredNutrients = false;
            }
            if (GatheredNutrients && canLayEggs && EggsInside > 0 && _currentState != SurvivalQuestState.LayEggs)
            {
                SetState(SurvivalQuestState.LayEggs);
            }

            label.text = Text();
        }

        private string Text()
        {
            switch (_currentState)
            {
                case SurvivalQuestState.Love:
                    return "A mate is near: hold [Q] to mate.";
                case SurvivalQuestState.GatherNutrients:
                    return "Eat to gather nutrients for your " + EggsInside + " eggs.";
                case SurvivalQuestState.LayEggs:
                    return "Press [Q] to lay eggs (" + EggsInside + " left).";
                case SurvivalQuestState.Babies:
                    return "Babies alive: " + BabiesAlive + ". Press [Q] to make them stay or follow.";
            }
            return string.Empty;
        }
    }
}

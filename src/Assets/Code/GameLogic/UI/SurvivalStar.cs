using UnityEngine;

namespace Assets.Code.GameLogic.UI
{
    public class SurvivalStar : MonoBehaviour
    {
        public enum StarType
        {
            River_0,
            River_1,
            River_2,
            Swamp_0,
            Swamp_1,
            Swamp_2,
            Ocean_0,
            Ocean_1,
            Ocean_2,
            GRMap_0,
            GRMap_1,
            GRMap_2
        }

        public GameObject Achieved;
        private StarType _type;

        public StarType Type
        {
            get { return _type; }
            set
            {
                _type = value;
                Achieved.SetActive(GetStarValue(value) > 0);
            }
        }

        public static int GetStarValue(StarType type)
        {
            return PlayerPrefs.GetInt("SurvivalStar/" + type, 0);
        }
    }
}

using UnityEngine;

namespace Assets.Code.GameLogic.UI
{
    public class MainMenu : MonoBehaviour
    {
        public static bool firstTimeInMenu = true;

        private static MainMenu _instance;

        public static bool isVisible
        {
            get { return _instance != null && _instance.gameObject.activeInHierarchy; }
        }

        void Awake()
        {
            _instance = this;
        }
    }
}

using Assets.Code.UI;
using UnityEngine;

namespace Assets.Code.GameLogic.UI
{
    public class SpectateButton : MonoBehaviour
    {
        public static bool IsSpectating;

        void Awake()
        {
            GetComponent<tk2dUIItem>().OnClick += Spectate;
        }

        private void Spectate()
        {
            IsSpectating = true;
            PlaytimeMenu.Instance.Turn(true);
        }
    }
}

/*
 * Registers itself as the static Instance in Awake and hides its object in Start, so other code
 * can reach it and show it later.
 */
using Assets.Code.UI;
using UnityEngine;

namespace Assets.Code.GameLogic.UI.Server
{
    public class ServerSettingsButton : MonoBehaviour
    {
        public static ServerSettingsButton Instance { get; private set; }
        void Awake()
        {
            Instance = this;
        }
        void Start()
        {
            gameObject.SetActive(false);
        }
    }
}

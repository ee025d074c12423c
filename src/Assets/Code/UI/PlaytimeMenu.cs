/*
 * Pause menu toggled with Escape. Turn(state) treats true as playing and false as paused. It sets
 * the time scale, shows the menu child only while paused and shows the HUD pieces only while
 * playing and not spectating. It also adds or removes the SpectateController on the game camera
 * and sets the cursor. The static STATE records the current mode, and setting Enabled to false
 * stops Escape from toggling.
 */
using Assets.Code.Generic;
using Assets.Code.GameLogic;
using Assets.Code.GameLogic.UI;
using Assets.Code.Networking.NetworkMessages;
using tk2dRuntime.TileMap;
using UnityEngine;

namespace Assets.Code.UI
{
    public class PlaytimeMenu : MonoBehaviour
    {
        /// <summary>
        /// True while playing and false while the menu is shown; it is written only by Turn.
        /// </summary>
        public static bool STATE;
        public ResumeButton ResumeButton;

        public static bool Enabled = true;

        public static PlaytimeMenu Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        // Use this for initialization
        void Start()
        {
            // Starts in the paused look: playtime bar hidden and cursor free, until the first call
            // to Turn.
            PlaytimeBar.Instance.gameObject.SetActive(false);

            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        // Update is called once per frame
        void Update()
        {
            if (Enabled)
            {
                if (Input.GetKeyUp(KeyCode.Escape))
                {
                    // Passes whether the menu is open: an open menu gives true and resumes play, a
                    // closed one gives false and pauses.
                    Turn(transform.GetChild(0).gameObject.activeSelf);
                }
            }
        }

        public void Turn(bool state)
        {
            STATE = state;
            // In a networked session time always runs at full speed; offline, pausing slows it to
            // 1% instead of stopping it.
            if (CustomNetworkManager.IsServer || CustomNetworkManager.IsClient)
            {
                Time.timeScale = 1;
            }
            else
            {
                Time.timeScale = state ? 1 : 0.01f;
            }

            Button.CloseAll();
            if (transform.GetChild(0) != null)
            {
                transform.GetChild(0).gameObject.SetActive(!STATE);
            }
            PlaytimeBar.Instance.gameObject.SetActive(STATE);
            
            MyHealth.Instance.gameObject.SetActive(STATE && !SpectateButton.IsSpectating);
            MyEnergy.Instance.gameObject.SetActive(STATE && !SpectateButton.IsSpectating);
            MyExperience.Instance.gameObject.SetActive(STATE && !SpectateButton.IsSpectating);
            MyPassive.Instance.gameObject.SetActive(STATE && !SpectateButton.IsSpectating && PlayerController.Instance != null && PlayerController.Instance.CurrentLivingEntity != null && PlayerController.Instance.CurrentLivingEntity.Passive != null);
            MyActive.Instance.gameObject.SetActive(STATE && !SpectateButton.IsSpectating && PlayerController.Instance != null && PlayerController.Instance.CurrentLivingEntity != null && PlayerController.Instance.CurrentLivingEntity.Active != null);

            MyLevel.Instance.gameObject.SetActive(STATE && !SpectateButton.IsSpectating);

            if (SpectateButton.IsSpectating)
            {
                // The controller is added only once, even when Turn is called again.
                if (InGameCamera.Instance != null && InGameCamera.Instance.gameObject.GetComponent<SpectateController>() == null)
                {
                    InGameCamera.Instance.gameObject.AddComponent<SpectateController>();
                }
            }
            else
            {
                if (InGameCamera.Instance.gameObject.GetComponent<SpectateController>() != null)
                {
                    Destroy(InGameCamera.Instance.gameObject.GetComponent<SpectateController>());
                }
            }

            if (SpectateButton.IsSpectating)
            {
                transform.GetChild(0).gameObject.SetActive(!STATE);
            }

            // During play the cursor is locked and hidden; while paused it is free and visible.
            Cursor.lockState = STATE ? CursorLockMode.Locked : CursorLockMode.None;
            Cursor.visible = !STATE;
        }

    }
}

using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.GameLogic.UI.Dialogues.Chat
{
    public class ChatInterfaces : MonoBehaviour
    {
        public tk2dUITextInput Input;
        public tk2dTextMesh Messages;
        public int MaxMessages = 6;

        private readonly List<string> _messages = new List<string>();
        private int _openedFrame;
        private int _closedFrame = -1;

        public static ChatInterfaces Instance { get; private set; }

        public static bool Active
        {
            get { return Instance != null && Instance.gameObject.activeSelf; }
        }

        void Awake()
        {
            Instance = this;
            gameObject.SetActive(false);
        }

        void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        void OnEnable()
        {
            if (_closedFrame == Time.frameCount)
            {
                // The Enter that sent a message must not open the chat again.
                gameObject.SetActive(false);
                return;
            }
            _openedFrame = Time.frameCount;
            Input.Text = string.Empty;
            Input.SetFocus();
        }

        void Update()
        {
            if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
            {
                gameObject.SetActive(false);
                return;
            }

            bool enter = UnityEngine.Input.GetKeyDown(KeyCode.Return) || UnityEngine.Input.GetKeyDown(KeyCode.KeypadEnter);
            if (!enter || Time.frameCount == _openedFrame)
            {
                return;
            }

            string text = Input.Text == null ? string.Empty : Input.Text.Trim();
            if (text.Length > 0 && PlayerController.Instance != null && PlayerController.Instance.CurrentLivingEntity != null)
            {
                string sender = CustomNetworkManager.IsClient || CustomNetworkManager.IsServer ? Steamworks.SteamFriends.GetPersonaName() : "You";
                PlayerController.Instance.CurrentLivingEntity.CallCmdSendChatMessage(sender + ":^c9999 " + text);
            }
            _closedFrame = Time.frameCount;
            gameObject.SetActive(false);
        }

        public void AddMessage(string message)
        {
            _messages.Add(message);
            if (_messages.Count > MaxMessages)
            {
                _messages.RemoveAt(0);
            }
            Messages.text = string.Join("\n", _messages);
        }
    }
}

/*
 * A toggle for one fish's spawn permission in the network manager's pending server settings;
 * `type` chooses the bot flag or the player flag. Both the getter and the setter of Value first
 * add a default FishSetting for a fish name that is not yet known, so even reading can add an
 * entry. Click flips Value and then calls ChangeSprite to animate the on-sprite. Outside code can
 * call ChangeSprite with another name to rebind the button and refresh its sprite.
 */
using System;
using UnityEngine;

namespace Assets.Code.GameLogic.UI.Server
{
    public class AllowedToSpawnToggleButton : MonoBehaviour
    {
        public enum Type
        {
            Bots,
            Players
        }

        public Type type;
        public string FishName;

        public GameObject OnSprite;

        private tk2dUIItem Item;
        private Coroutine _current;

        public bool Value
        {
            get
            {
                Networking.NetworkMessages.ServerSettingsMessage cs = CustomNetworkManager.Instance.ChangedServerSettings;
                // The missing entry is created with FishSetting's defaults, so the indexer below
                // never meets an absent key.
                if (!cs.FishSpawnsEnabled.ContainsKey(FishName))
                {
                    cs.FishSpawnsEnabled.Add(FishName, new Networking.NetworkMessages.ServerSettingsMessage.FishSetting());
                }
                if (type == Type.Bots)
                {
                    return cs.FishSpawnsEnabled[FishName].AllowBotSpawn;
                }
                if (type == Type.Players)
                {
                    return cs.FishSpawnsEnabled[FishName].AllowPlayerSpawn;
                }
                // Fallback for any value outside the two enum members.
                return false;
            }
            set
            {
                Networking.NetworkMessages.ServerSettingsMessage cs = CustomNetworkManager.Instance.ChangedServerSettings;
                if (!cs.FishSpawnsEnabled.ContainsKey(FishName))
                {
                    cs.FishSpawnsEnabled.Add(FishName, new Networking.NetworkMessages.ServerSettingsMessage.FishSetting());
                }
                if (type == Type.Bots)
                {
                    cs.FishSpawnsEnabled[FishName].AllowBotSpawn = value;
                }
                if (type == Type.Players)
                {
                    cs.FishSpawnsEnabled[FishName].AllowPlayerSpawn = value;
                }
            }
        }

        void OnEnable()
        {
            GetComponent<tk2dUIItem>().OnClick += Click;
            // Snaps the sprite to the current state without animating it.
            OnSprite.gameObject.SetActive(Value);
        }

        void OnDisable()
        {
            GetComponent<tk2dUIItem>().OnClick -= Click;
        }

        void Click()
        {
            Value = !Value;
            // Passing the current FishName keeps the binding and only refreshes the sprite.
            ChangeSprite(FishName);
        }

        public void ChangeSprite(string fishName)
        {
            FishName = fishName;

            // Stops the previous ease so that two coroutines don't both drive the sprite's scale.
            if (_current != null)
            {
                StopCoroutine(_current);
            }

            if (Value)
            {
                OnSprite.gameObject.SetActive(true);
                // Coroutines only start on an active object; when it is inactive, the sprite stays
                // visible at its current scale.
                if(gameObject.activeInHierarchy)
                _current = StartCoroutine(Ease._Vector3(OnSprite.transform.localScale, Vector3.one, 0.5f, EaseType.InOut, vector3 => OnSprite.transform.localScale = vector3));
            }
            else if (gameObject.activeInHierarchy)
            {
                // Shrinks the sprite over 0.5 seconds, and the completion callback then
                // deactivates it.
                _current = StartCoroutine(Ease._Vector3(OnSprite.transform.localScale, Vector3.zero, 0.5f, EaseType.InOut, vector3 => OnSprite.transform.localScale = vector3, () => OnSprite.gameObject.SetActive(false)));
            }
            else
            {
                // On an inactive object the sprite is hidden at once, with no animation.
                OnSprite.gameObject.SetActive(false);
            }
        }
    }
}

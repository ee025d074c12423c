/*
 * A toggle for one boolean ServerSettings entry. Click only flips Value. The sprite is animated by
 * ChangeSprite, which is subscribed to ServerSettings.OnChangeB and skips events for other keys.
 * It is also called once on enable to match the stored state.
 */
using UnityEngine;

namespace Assets.Code.GameLogic.UI.Server
{
    public class ToggleButton : MonoBehaviour
    {
        public ServerSettings.B Setting;

        public GameObject OnSprite;

        private tk2dUIItem Item;
        private Coroutine _current;

        public bool Value
        {
            get { return Assets.Code.GameLogic.UI.Server.ServerSettings.Instance[Setting]; }
            set { Assets.Code.GameLogic.UI.Server.ServerSettings.Instance[Setting] = value; }
        }

        void OnEnable()
        {
            ChangeSprite(Setting, false);
            ServerSettings.OnChangeB += ChangeSprite;
            GetComponent<tk2dUIItem>().OnClick += Click;
            OnSprite.gameObject.SetActive(Value);
        }

        void OnDisable()
        {
            ServerSettings.OnChangeB -= ChangeSprite;
            GetComponent<tk2dUIItem>().OnClick -= Click;
        }

        void Click()
        {
            Value = !Value;
        }

        private void ChangeSprite(ServerSettings.B setting, bool b)
        {
            // The event is raised for any boolean key, so changes to other settings are ignored
            // here.
            if (setting != Setting)
            {
                return;
            }

            // Stops any earlier ease before starting a new one, so quick toggles don't fight over
            // the scale.
            if (_current != null)
            {
                StopCoroutine(_current);
            }

            if (Value)
            {
                OnSprite.gameObject.SetActive(true);
                _current = StartCoroutine(Ease._Vector3(OnSprite.transform.localScale, Vector3.one, 0.5f, EaseType.InOut, vector3 => OnSprite.transform.localScale = vector3));
            }
            else
            {
                // The shrink ends by deactivating the sprite through the completion callback.
                _current = StartCoroutine(Ease._Vector3(OnSprite.transform.localScale, Vector3.zero, 0.5f, EaseType.InOut, vector3 => OnSprite.transform.localScale = vector3, () => OnSprite.gameObject.SetActive(false)));
            }
        }
    }
}

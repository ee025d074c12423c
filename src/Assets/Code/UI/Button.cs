using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.UI
{
    public class Button : MonoBehaviour
    {
        public GameObject Panel;
        public Button LeftButton;
        public Button RightButton;
        public float HoverScale = 1.1f;

        private static readonly List<Button> _buttons = new List<Button>();
        private static Button _hovered;
        private static float _movedAt = -1;
        private Vector3 _scale;

        public static Button MiddlePanel { get; private set; }

        public static bool MiddlePanelOpened
        {
            get { return MiddlePanel != null && MiddlePanel.Panel != null && MiddlePanel.Panel.activeSelf; }
        }

        public static void CloseAll()
        {
            foreach (Button button in _buttons)
            {
                if (button != null && button.Panel != null)
                {
                    button.Panel.SetActive(false);
                }
            }
            MiddlePanel = null;
        }

        void Awake()
        {
            _buttons.Add(this);
            _scale = transform.localScale;
            tk2dUIItem item = GetComponent<tk2dUIItem>();
            if (item != null)
            {
                item.OnClick += Click;
                item.OnHoverOver += OnHoverOn;
                item.OnHoverOut += OnHoverOff;
            }
        }

        void OnDestroy()
        {
            _buttons.Remove(this);
            if (MiddlePanel == this)
            {
                MiddlePanel = null;
            }
        }

        void Update()
        {
            if (_hovered != this || _movedAt == Time.unscaledTime)
            {
                return;
            }
            Button next = Input.GetKeyDown(KeyCode.LeftArrow) ? LeftButton : Input.GetKeyDown(KeyCode.RightArrow) ? RightButton : null;
            if (next != null)
            {
                _movedAt = Time.unscaledTime;
                next.OnHoverOn();
            }
        }

        private void Click()
        {
            if (Panel == null)
            {
                return;
            }
            bool open = MiddlePanel == this && Panel.activeSelf;
            CloseAll();
            if (!open)
            {
                Panel.SetActive(true);
                MiddlePanel = this;
            }
        }

        public void OnHoverOn()
        {
            if (_hovered != null && _hovered != this)
            {
                _hovered.OnHoverOff();
            }
            _hovered = this;
            transform.localScale = _scale * HoverScale;
        }

        public void OnHoverOff()
        {
            if (_hovered == this)
            {
                _hovered = null;
            }
            transform.localScale = _scale;
        }
    }
}

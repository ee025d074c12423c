/*
 * Shows a shared Description panel with this object's title, text and icon while the pointer
 * hovers over it, and hides the panel on hover-out. Hover handlers are attached on enable and
 * removed on disable. The panel is created on first use by either handler.
 */
using Assets.Code.Generic;
using UnityEngine;

namespace Assets.Code.GameLogic.UI
{
    [RequireComponent(typeof(tk2dUIItem))]
    public class Questionmark : MonoBehaviour
    {
        public string title;
        [Multiline(5)]
        public string text;

        public Texture2D icon;

        private void OnEnable()
        {
            GetComponent<tk2dUIItem>().isHoverEnabled = true;
            GetComponent<tk2dUIItem>().OnHoverOver += Show;
            GetComponent<tk2dUIItem>().OnHoverOut += Hide;
        }

        private void OnDisable()
        {
            GetComponent<tk2dUIItem>().OnHoverOver -= Show;
            GetComponent<tk2dUIItem>().OnHoverOut -= Hide;
            // Only hide the panel if this object opened it, so disabling one icon leaves another
            // icon's panel open.
            if (Description.Instance != null && Description.Instance.Caller == gameObject)
            {
                Hide();
            }
        }

        private void Hide()
        {
            if (!Description.Exists)
            {
                Description.Create();
            }
            Description.Instance.Hide(gameObject);

        }

        private void Show()
        {
            if (!Description.Exists)
            {
                Description.Create();
            }

            Description.Instance.Show(title, gameObject, text, icon);
        }
    }
}

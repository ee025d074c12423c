using Assets.Code.Generic;
using Code.Core.Client.UI.Scripts;
using UnityEngine;

namespace Assets.Code.GameLogic.UI
{
    public class Description : Monosingleton<Description>
    {
        public tk2dTextMesh Title;
        public tk2dTextMesh Text;
        public Icon Icon;

        public GameObject Caller { get; private set; }

        public void Show(string title, GameObject caller, string text, Texture2D icon)
        {
            Caller = caller;
            Title.text = title;
            Text.text = text;
            Icon.gameObject.SetActive(icon != null);
            Icon.Texture = icon;
            gameObject.SetActive(true);
        }

        public void Hide(GameObject caller)
        {
            if (Caller != caller)
            {
                return;
            }
            Caller = null;
            gameObject.SetActive(false);
        }
    }
}

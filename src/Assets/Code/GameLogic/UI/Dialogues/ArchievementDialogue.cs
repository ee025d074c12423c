using System.Collections;
using UnityEngine;

namespace Assets.Code.GameLogic.UI.Dialogues
{
    public class ArchievementDialogue : Dialogue
    {
        public tk2dTextMesh NameLabel;
        public tk2dSprite Sprite;
        public float ShowTime = 5f;

        public static Dialogue Show(string name, string description, string sprite)
        {
            ArchievementDialogue dialogue = ((GameObject)Instantiate(Resources.Load("UI/Dialogues/ArchievementDialogue"))).GetComponent<ArchievementDialogue>();
            dialogue.NameLabel.text = name;
            dialogue.label.text = description;
            dialogue.Sprite.SetSprite(sprite);
            return dialogue;
        }

        protected override void Start()
        {
            base.Start();
            StartCoroutine(CloseLater());
        }

        private IEnumerator CloseLater()
        {
            yield return new WaitForSeconds(ShowTime);
            Close();
        }
    }
}

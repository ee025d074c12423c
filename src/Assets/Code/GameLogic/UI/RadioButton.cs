using UnityEngine;

namespace Assets.Code.GameLogic.UI
{
    public class RadioButton : MonoBehaviour
    {
        public GameObject _on;

        void Awake()
        {
            RadioButtonGroup group = transform.parent.GetComponent<RadioButtonGroup>();
            group.Buttons.Add(this);
            UnCheck();
            GetComponent<tk2dUIItem>().OnClick += () => group.ClickedOn(this);
        }

        public virtual void Check()
        {
            _on.SetActive(true);
        }

        public virtual void UnCheck()
        {
            _on.SetActive(false);
        }
    }
}

// Stands in for 2D Toolkit's tk2dUITextInput: holds the entered text, shown on its label, and whether it has the focus.
using UnityEngine;

public class tk2dUITextInput : MonoBehaviour
{
    public tk2dTextMesh inputLabel;
    [SerializeField]
    private string text = "";

    public bool IsFocus { get; private set; }

    public string Text
    {
        get
        {
            return text;
        }
        set
        {
            text = value ?? "";
            if (inputLabel != null)
            {
                inputLabel.text = text;
            }
        }
    }

    public void SetFocus()
    {
        IsFocus = true;
    }
}

// Stands in for 2D Toolkit's tk2dUITextInput: holds the entered text, shown on its label. One input has the focus at a
// time, given by SetFocus or by a click on the input's tk2dUIItem; while focused and active it takes the characters
// typed each frame (Input.inputString), a "\b" taking the last one away.
using System;
using UnityEngine;

public class tk2dUITextInput : MonoBehaviour
{
    public tk2dTextMesh inputLabel;
    [SerializeField]
    private string text = "";

    private static tk2dUITextInput _focused;

    public bool IsFocus
    {
        get { return _focused == this; }
    }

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
        _focused = this;
    }

    private void Awake()
    {
        tk2dUIItem item = GetComponent<tk2dUIItem>();
        if (item != null)
        {
            item.OnClick += SetFocus;
        }
    }

    private void Update()
    {
        if (!IsFocus)
        {
            return;
        }
        foreach (char c in Input.inputString)
        {
            Text = c == '\b' ? Text.Substring(0, Math.Max(0, Text.Length - 1)) : Text + c;
        }
    }
}

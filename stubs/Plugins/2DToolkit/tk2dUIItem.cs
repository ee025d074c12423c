// Stands in for 2D Toolkit's tk2dUIItem: a clickable UI item raising its events and sending its messages; SimulateClick and SimulateHover do what the mouse does.
using System;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
    public GameObject sendMessageTarget;
    public string SendMessageOnDownMethodName = "";
    public string SendMessageOnReleaseMethodName = "";
    public string SendMessageOnClickMethodName = "";
    public bool isHoverEnabled;

    public event Action OnDown;
    public event Action OnRelease;
    public event Action OnClick;
    public event Action OnHoverOver;
    public event Action OnHoverOut;

    public void SimulateClick()
    {
        if (!enabled || !gameObject.activeInHierarchy)
        {
            return;
        }
        Raise(OnDown, SendMessageOnDownMethodName);
        Raise(OnRelease, SendMessageOnReleaseMethodName);
        Raise(OnClick, SendMessageOnClickMethodName);
    }

    // What pressing the mouse button on the item (down) or letting it go does.
    public void SimulatePress(bool down)
    {
        if (enabled && gameObject.activeInHierarchy)
        {
            Raise(down ? OnDown : OnRelease, down ? SendMessageOnDownMethodName : SendMessageOnReleaseMethodName);
        }
    }

    // What the mouse entering (over) or leaving the item does, when hovering is on.
    public void SimulateHover(bool over)
    {
        if (isHoverEnabled)
        {
            Raise(over ? OnHoverOver : OnHoverOut, null);
        }
    }

    private void Raise(Action handlers, string methodName)
    {
        if (handlers != null)
        {
            handlers();
        }
        if (sendMessageTarget != null && !string.IsNullOrEmpty(methodName))
        {
            sendMessageTarget.SendMessage(methodName, SendMessageOptions.RequireReceiver);
        }
    }
}

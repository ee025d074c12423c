// Stands in for 2D Toolkit's tk2dUIItem: a clickable UI item raising its events and sending its messages; SimulateClick does what a mouse click does.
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

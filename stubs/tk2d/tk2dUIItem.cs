// Replaces 2D Toolkit (tk2d): the UI item, a touchable button. A click raises down, up, click and
// release, each through its events and the method named on its send-message target. As the engine
// does where it calls a script, an exception thrown by a handler is logged and the tap goes on.
using System;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
    public GameObject sendMessageTarget;
    public string SendMessageOnDownMethodName = "";
    public string SendMessageOnUpMethodName = "";
    public string SendMessageOnClickMethodName = "";
    public string SendMessageOnReleaseMethodName = "";

    public event Action OnDown;
    public event Action OnUp;
    public event Action OnClick;
    public event Action OnRelease;
    public event Action<tk2dUIItem> OnDownUIItem;
    public event Action<tk2dUIItem> OnUpUIItem;
    public event Action<tk2dUIItem> OnClickUIItem;
    public event Action<tk2dUIItem> OnReleaseUIItem;

    /// <summary>
    /// A tap on the item: down, up, click, release; a press held runs held between down and up.
    /// An item that is inactive or disabled takes no input and answers false.
    /// </summary>
    public bool SimulateClick(Action held = null)
    {
        if (!isActiveAndEnabled)
        {
            return false;
        }
        Raise(OnDown, OnDownUIItem, SendMessageOnDownMethodName);
        held?.Invoke();
        Raise(OnUp, OnUpUIItem, SendMessageOnUpMethodName);
        Raise(OnClick, OnClickUIItem, SendMessageOnClickMethodName);
        Raise(OnRelease, OnReleaseUIItem, SendMessageOnReleaseMethodName);
        return true;
    }

    public void ClearEvents()
    {
        OnDown = OnUp = OnClick = OnRelease = null;
        OnDownUIItem = OnUpUIItem = OnClickUIItem = OnReleaseUIItem = null;
    }

    private void Raise(Action action, Action<tk2dUIItem> itemAction, string methodName)
    {
        try
        {
            if (action != null)
            {
                action();
            }
            if (itemAction != null)
            {
                itemAction(this);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        if (sendMessageTarget != null && !string.IsNullOrEmpty(methodName))
        {
            sendMessageTarget.SendMessage(methodName, this);
        }
    }
}

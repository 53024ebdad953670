// Replaces 2D Toolkit (tk2d): UI controls driven by a UI item (toggle button, up/down button)
// and the progress bar.
using System;
using UnityEngine;

public class tk2dUIBaseItemControl : MonoBehaviour
{
    public tk2dUIItem uiItem;
    public GameObject sendMessageTarget;

    protected void DoSendMessage(string methodName, object param)
    {
        if (sendMessageTarget != null && !string.IsNullOrEmpty(methodName))
        {
            sendMessageTarget.SendMessage(methodName, param);
        }
    }
}

/// <summary>
/// A click flips IsOn and raises OnToggle and the send-message target; setting IsOn raises
/// OnToggle only, and only on a change.
/// </summary>
public class tk2dUIToggleButton : tk2dUIBaseItemControl
{
    public GameObject offStateGO;
    public GameObject onStateGO;
    public string SendMessageOnToggleMethodName = "";
    [SerializeField] private bool isOn;

    public event Action<tk2dUIToggleButton> OnToggle;

    public bool IsOn
    {
        get { return isOn; }
        set
        {
            if (isOn != value)
            {
                isOn = value;
                SetState();
                if (OnToggle != null)
                {
                    OnToggle(this);
                }
            }
        }
    }

    private void OnEnable()
    {
        if (uiItem != null)
        {
            uiItem.OnClick += ButtonToggle;
        }
        SetState();
    }

    private void OnDisable()
    {
        if (uiItem != null)
        {
            uiItem.OnClick -= ButtonToggle;
        }
    }

    private void ButtonToggle()
    {
        IsOn = !isOn;
        DoSendMessage(SendMessageOnToggleMethodName, this);
    }

    private void SetState()
    {
        if (offStateGO != null)
        {
            offStateGO.SetActive(!isOn);
        }
        if (onStateGO != null)
        {
            onStateGO.SetActive(isOn);
        }
    }
}

/// <summary>Shows its down state while its item is pressed, its up state otherwise.</summary>
public class tk2dUIUpDownButton : tk2dUIBaseItemControl
{
    public GameObject upStateGO;
    public GameObject downStateGO;

    private void OnEnable()
    {
        if (uiItem != null)
        {
            uiItem.OnDown += Down;
            uiItem.OnRelease += Up;
        }
    }

    private void OnDisable()
    {
        if (uiItem != null)
        {
            uiItem.OnDown -= Down;
            uiItem.OnRelease -= Up;
        }
    }

    private void Down()
    {
        SetState(true);
    }

    private void Up()
    {
        SetState(false);
    }

    private void SetState(bool down)
    {
        if (upStateGO != null)
        {
            upStateGO.SetActive(!down);
        }
        if (downStateGO != null)
        {
            downStateGO.SetActive(down);
        }
    }
}

public class tk2dUIProgressBar : MonoBehaviour
{
    [SerializeField] private float percent;

    /// <summary>Progress from 0 to 1.</summary>
    public float Value
    {
        get { return percent; }
        set { percent = Mathf.Clamp01(value); }
    }
}

// Replaces 2D Toolkit (tk2d): the text input. It keeps its text, shows it in its input label (or
// the empty-display text when empty and unfocused) and raises OnTextChange (and its send-message
// target) when the text changes.
using System;
using UnityEngine;

public class tk2dUITextInput : MonoBehaviour
{
    public tk2dTextMesh inputLabel;
    public tk2dTextMesh emptyDisplayLabel;
    public GameObject sendMessageTarget;
    public string SendMessageOnTextChangeMethodName = "";
    [SerializeField] private string text = "";
    [SerializeField] private string _emptyDisplayText = "";
    private bool isSelected;

    public event Action<tk2dUITextInput> OnTextChange;

    public string Text
    {
        get { return text; }
        set
        {
            value = value ?? "";
            if (text == value)
            {
                return;
            }
            text = value;
            UpdateDisplay();
            if (OnTextChange != null)
            {
                OnTextChange(this);
            }
            if (sendMessageTarget != null && !string.IsNullOrEmpty(SendMessageOnTextChangeMethodName))
            {
                sendMessageTarget.SendMessage(SendMessageOnTextChangeMethodName, this);
            }
        }
    }

    public string emptyDisplayText
    {
        get { return _emptyDisplayText; }
        set
        {
            _emptyDisplayText = value ?? "";
            UpdateDisplay();
        }
    }

    /// <summary>No on-screen keyboard opens here, so there is none to give.</summary>
    public TouchScreenKeyboard GetKeyboard()
    {
        return null;
    }

    public void SetFocus(bool focus)
    {
        isSelected = focus;
        UpdateDisplay();
    }

    public void InputDeselected()
    {
        SetFocus(false);
    }

    private void OnEnable()
    {
        UpdateDisplay();
    }

    private void UpdateDisplay()
    {
        bool showEmpty = text.Length == 0 && !isSelected;
        if (inputLabel != null)
        {
            inputLabel.text = text;
            inputLabel.Commit();
            inputLabel.gameObject.SetActive(!showEmpty);
        }
        if (emptyDisplayLabel != null)
        {
            emptyDisplayLabel.text = _emptyDisplayText;
            emptyDisplayLabel.Commit();
            emptyDisplayLabel.gameObject.SetActive(showEmpty);
        }
    }
}

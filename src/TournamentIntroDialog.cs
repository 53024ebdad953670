/*
 * Dialog with a single action button; Init stores a callback, and a click closes the dialog and
 * then runs that callback.
 */
using UnityEngine;
using Engine;
using System;

public class TournamentIntroDialog : DialogView {

    public tk2dTextMesh HeaderText;
    public tk2dTextMesh BodyText;

    public tk2dUIItem ActionButton;

    public Action OnAction;

    void Start()
    {
        ActionButton.OnClick += ActionButton_Click;
    }


    public void Init(Action onAction)
    {
        OnAction = onAction;
    }

    void ActionButton_Click()
    {
        Close();

        if (OnAction != null)
        {
            OnAction();
        }
    }
}

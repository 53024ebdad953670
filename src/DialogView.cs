using System;
using UnityEngine;

/// <summary>
/// Base of every dialog. The dialog manager creates it from its prefab, shows it with Open when
/// its turn in the queue comes, and shows the next one when Close reports it done.
/// </summary>
public class DialogView : MonoBehaviour
{
    /// <summary>
    /// Modal dialogs sit behind the modal background; the others behind the hidden one, a click on
    /// which closes every dialog.
    /// </summary>
    public bool modal = true;

    /// <summary>
    /// While a blocking dialog is open, UILogic reports a dialog block and autospin stops.
    /// </summary>
    public bool blockingDialog = true;

    /// <summary>
    /// Such a dialog is closed as soon as another dialog is queued.
    /// </summary>
    public bool destroyOnNewDialogQueued;

    public event Action OnDialogOpen;

    public event Action OnDialogClosed;

    internal Assets.SlotMachineLogic.DialogManager Owner;

    public virtual void Open()
    {
        gameObject.SetActive(true);
        if (OnDialogOpen != null)
        {
            OnDialogOpen();
        }
    }

    /// <summary>
    /// Destroys the dialog, raises OnDialogClosed and lets the manager show the next dialog.
    /// </summary>
    public virtual void Close()
    {
        if (this == null)
        {
            return;
        }
        gameObject.SetActive(false);
        Destroy(gameObject);
        FireCloseEvent();
        if (Owner != null)
        {
            Owner.OnCloseDialog(this, true);
        }
    }

    protected void FireCloseEvent()
    {
        // Raised once: a second Close of the same dialog tells no one again.
        Action closed = OnDialogClosed;
        OnDialogClosed = null;
        if (closed != null)
        {
            closed();
        }
    }
}

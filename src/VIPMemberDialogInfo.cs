using System;
using UnityEngine;

public class VIPMemberDialogInfo : VIPMemberDialog
{
    /// <summary>
    /// Closes the dialog.
    /// </summary>
    public override void Close()
    {
        //UnityExceptions in calling Destroy is due probably to double calling of close from something else.
        try
        {
            // The object is deactivated before Destroy so it stops rendering and updating within
            // the current frame, since Destroy completes later.
            if (this.gameObject != null)
            {
                gameObject.SetActive(false);
                UnityEngine.Object.Destroy(this.gameObject);
            }

            FireCloseEvent();
        }
        catch (Exception)
        {
            UnityEngine.Debug.LogWarning("Attemted to close a dialog that was already disposed");
        }

        // Notifying the dialog manager that this dialog completed
        UILogic ui = UnityEngine.Object.FindObjectOfType<UILogic>();
        if (ui != null && ui.DialogManager != null)
        {
            ui.DialogManager.OnCloseDialog(this, true);
        }
    }
}

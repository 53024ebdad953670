/*
 * Notification dialog whose play action reloads the lobby loader scene and can close itself.
 */
using UnityEngine;

public class UserModNotif : DialogView {
    public tk2dTextMesh Text;
    public bool CloseOnReload { get; set; }

    public void UIPlay() {
        Application.LoadLevel("LobbyLoader");
        if(CloseOnReload) {
            Close();
        }
    }
}

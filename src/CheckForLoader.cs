/*
 * In the editor only, when the scene has no "ProgressBar" object, deactivates each listed object
 * and loads the "PreLobby" scene instead.
 */
using System.Collections.Generic;
using UnityEngine;

public class CheckForLoader : MonoBehaviour
{
    public List<GameObject> StuffToDisable;

    void Awake()
    {

        if (Application.isEditor && GameObject.Find("ProgressBar") == null)
        {
            foreach (var toDisable in this.StuffToDisable)
            {
                toDisable.SetActive(false);
            }

            Application.LoadLevel("PreLobby");
        }
    }
}

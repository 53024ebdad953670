/*
 * Init step that points AppboyManager at the current user's ID, so User must already be loaded;
 * Execute ends after one frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InitAppboy : IInitStep
{
    public InitAppboy()
    {
    }

    public string GetName()
    {
        return "InitAppboy";
    }

    public IEnumerator Execute()
    {
        AppboyManager.Instance.ChangeUser(UserManager.Instance.User.UserID);
        yield return null;
    }
}

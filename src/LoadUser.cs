/*
 * Init step that loads the user through UserManager, then passes the user ID to StatsManager and
 * PivStatManager.
 */
using UnityEngine;
using System.Collections;
using Engine;
using System.Collections.Generic;
using System;

public class LoadUser : IInitStep {
    private MonoBehaviour unityRunner;

    public LoadUser(MonoBehaviour unityRunner) {
        this.unityRunner = unityRunner;
    }

    public string GetName() {
        return "LoadUser";
    }

    public IEnumerator Execute() {
        // At least one persistence implementation must be set; with none, the step throws before
        // anything loads.
        if (PlatformConstants.Persistence.Length == 0) {
            throw new Exception("No persistence implementations set in PlatformConstants.cs");
        }

        // Runs UserManager.Initialize as a nested coroutine and waits for it, so User is ready for
        // the calls below.
        yield return unityRunner.StartCoroutine(UserManager.Instance.Initialize());
        UserManager.EnsureSetup(UserManager.Instance.User);
		StatsManager.Instance.SetUserId(UserManager.Instance.User.UserID);
		Debug.Log ("Emitter: LoadUser Executed");

        PivStatManager.Instance.Init(UserManager.Instance.User.UserID,true);

        yield return null;
    }
}

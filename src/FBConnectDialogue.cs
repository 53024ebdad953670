/*
 * Offers two choices: play as a guest, which just closes the dialog, or log in with Facebook. The
 * login coroutine requests read permissions and records on the user whether login succeeded. If no
 * local Facebook user exists yet, it loads one, then closes the dialog after the callback arrives.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;

public class FBConnectDialogue : DialogView
{
	public tk2dUIItem Guest;
	public tk2dUIItem FBLogin;

	// Use this for initialization
	void Start ()
	{
		if (Guest != null) {
			Guest.OnClick += Close;
		}
		if (FBLogin != null) {
			FBLogin.OnClick += LogInToFB;
		}

	}

	public override void Close ()
	{
		base.Close ();
	}

	public void LogInToFB(){
		StartCoroutine (LogInToFBRoutine ());
	}

	IEnumerator LogInToFBRoutine(){
		var waitingForFBAuth = true;

		var perms = new List<string>() { "public_profile", "email", "user_friends"};
		FB.LogInWithReadPermissions(perms, result => {
			waitingForFBAuth = false;
			Debug.Log("FB Login Result is " + result.Error + " " + result.RawResult);

			UserManager.Instance.User.IsFBUser = FB.IsLoggedIn;
			if (FacebookManager.Instance.LocalUser == null) {
				FacebookManager.Instance.LoadRemoteOrCachedUser(null);
			}
        });


		// Polls once per frame until the login callback clears the flag, so Close runs only after
		// the login state is stored.
		while (waitingForFBAuth) {
			yield return null;
		}

		Close ();
	}

}

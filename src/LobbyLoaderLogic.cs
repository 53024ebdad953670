/*
 * Loading-screen controller that picks which lobby scene to load from the user's last bundle
 * configuration and reports progress on a LoadingBar. Start hides the main UI camera and chat,
 * then runs LoadLobbyAsync. Meanwhile Update feeds the bar from the remote lobby download while
 * one is active, and otherwise from the scene load.
 */
using System;
using System.Collections;
using Engine;
using UnityEngine;

public class LobbyLoaderLogic : MonoBehaviour
{
	public LoadingBar ProgressBar;
	private AsyncOperation Async;
	public Camera LoadCam;
	LobbyLoader Loader;

	void Start()
	{
		LoadCam.transparencySortMode = TransparencySortMode.Orthographic;
		UILogic uiLogic = FindObjectOfType<UILogic>();
		if(uiLogic != null)
		{
			uiLogic.Camera.gameObject.SetActive(false);
			if(ChatManager.Instance.IsActive() && uiLogic.ChatUI != null)
				uiLogic.ChatUI.Hide();
		}
		StartCoroutine(LoadLobbyAsync());
	}
	
	void Update()
	{

		if (Loader != null && Loader.Request != null)
		{
			ProgressBar.Value = Loader.Request.downloadProgress;
		}
		else if (Async != null)
			ProgressBar.Value = this.Async.progress;
	}

	private IEnumerator LoadLobbyAsync()
	{
		System.GC.Collect ();
		LobbyConfig lobbyConfig = UserManager.Instance.User.LastBundleConfig.GetLobbyConfig(UserManager.Instance.User.CurrentLobby);
		if(lobbyConfig != null) 
		{
			// The checks run in a fixed order and the first match loads its scene: full, ortho,
			// ortho big cards, then a first lobby whose filename is "lobbybase".
			if(UserManager.Instance.User.LastBundleConfig.IsFullLobby())
			{
				Async = Application.LoadLevelAsync("LobbyFull");
				yield break;
			}
			if(UserManager.Instance.User.LastBundleConfig.IsOrthoLobby())
			{
				Async = Application.LoadLevelAsync("LobbyOrtho");
				yield break;
			}
			if (UserManager.Instance.User.LastBundleConfig.IsOrthoLobbyBigCards())
			{
				Async = Application.LoadLevelAsync("LobbyOrthoBigCards");
				yield break;
			}
			if(UserManager.Instance.User.LastBundleConfig.Lobbies[0].Filename.ToLower() == "lobbybase")
			{
				Async = Application.LoadLevelAsync("LobbyBase");
				yield break;
			}
			// A remote lobby is downloaded first. Loader is then cleared so Update switches to
			// scene-load progress, and "Lobby1" is loaded after.
			if (lobbyConfig.IsRemote) 
			{
				Loader = new LobbyLoader(lobbyConfig);
				Debug.Log("Attempting to load remote lobby from: " + Loader.GetAssetUrl());
				yield return StartCoroutine(Loader.Load());
				Loader = null;
			}	
		} 
		else if (UserManager.Instance.User.CurrentLobby == -1)
		{
			Async = Application.LoadLevelAsync("LobbyOrthoVIPBigCards");
			yield break;
		}
		Async = Application.LoadLevelAsync("Lobby1");
	}
}

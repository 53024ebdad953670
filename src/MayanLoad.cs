/*
 * Loading screen for a scene added on top of the current one. Start loads LevelToLoad additively
 * and Update mirrors its progress in the bar. When loading ends, the bar is hidden and the
 * continue button appears. Clicking it turns the game UI's modal mode off, destroys this object
 * and calls the bet reminder.
 */
using System;
using UnityEngine;
using System.Collections;

public class MayanLoad : MonoBehaviour
{

    public Camera LoadingCamera;
    public GameObject Content;
    public int LevelToLoad;
    public tk2dUIProgressBar Progress;
    public tk2dUIItem ContinueButton;
    public Material BGOverride;
    public GameObject BG;

    AsyncOperation async;
    bool registered;
    IEnumerator Start()
    {

        ContinueButton.gameObject.SetActive(false);
        async = Application.LoadLevelAdditiveAsync(LevelToLoad);
        yield return async;
        
        Debug.Log("Loaded");
        ContinueButton.gameObject.SetActive( true);
         ContinueButton.OnClick += new System.Action(ContinueButton_OnClick);
        Progress.gameObject.SetActive(false);
       
    }

    void ContinueButton_OnClick()
    {
        Debug.Log("Destroying!");
        GameLogic gl = GameObject.FindObjectOfType<GameLogic>();
        gl.UI.Modal = ModalMode.Off;
        

        // Destroy takes effect at the end of the frame, so this flag keeps a repeated click from
        // calling LoadingBetReminder twice.
        if (!registered)
        {
            Destroy(gameObject);
            registered = true;
            gl.LoadingBetReminder(); 
        }
        
        Content.SetActive(false);        
    }

    // Update is called once per frame
    void Update()
    {
        // async stays null until Start begins the load.
        if (async != null && async.progress < 1)
        {
            Progress.Value = async.progress;

        }
    }
    
}

/*
 * Lobby card for one machine. On Start it looks up the machine's lobby entry by MachineName. It
 * unlocks the play button when the player's level reaches the entry's level, or grays it out and
 * shows the required level. A description starting with "#" moves the header instead of being
 * shown. Play clicks and LaunchMachine raise OnPlayClicked with a MachineClickedEvent, and
 * progressive cards rewrite their three jackpot texts on every FixedUpdate.
 */
using System;
using System.Linq;
using UnityEngine;

public class MapCard : DownloadableLobbyCard
{
    public string LoadType;
    public tk2dUIItem PlayButton;
    public tk2dSlicedSprite PlayButtonSprite;
    public GameObject LockedTextObject;
    public GameObject PlayTextObject;
    public tk2dSprite Background;
    public tk2dTextMesh DescriptionText;
    public tk2dSprite HeaderSprite;
    public tk2dTextMesh LockedLevel;
    public GameObject ProgressiveBackground;
    public tk2dTextMesh GrandJackpotText;
    public tk2dTextMesh MajorJackpotText;
    public tk2dTextMesh MiniJackpotText;
    public ActiveOnLevelScript ButtonLevelVFX; 

    public event EventHandler<MachineClickedEvent> OnPlayClicked;
    public bool IsProgressive;

    // Use this for initialization
    public void Start()
    {
        DownloadProgressBar.gameObject.SetActive(false);

        // Takes the first lobby entry with this name. With none, the button only gets the
        // lobby_100 sprite and no click handler.
        Engine.LobbyItem LevelOfItem = ConfigManager.Instance.LobbyLayout.Find(b => b.Name == MachineName);

        if (LevelOfItem != null)
        {
            if (ButtonLevelVFX != null)
                ButtonLevelVFX.Level = LevelOfItem.Level;

            // An entry at level 10 unlocks for a player at level 10 or above; for a player at
            // level 9 the card is locked and LockedLevel shows "10".
            if (LevelOfItem.Level <= UserManager.Instance.User.Level.LevelNum)
            {
                // The click handler is attached only on this branch, so clicks on a locked button
                // raise no event.
                PlayButton.OnClick += new Action(PlayButton_OnClick);
                LockedLevel.gameObject.SetActive(false);

                if ((LockedTextObject != null) && (LockedTextObject.gameObject != null))
                    LockedTextObject.SetActive(false);

                PlayButtonSprite.SetSprite("ui_button_chrome_blue");
            }
            else
            {
                Debug.Log("LEVEL: " + LevelOfItem.Level);
                // Lock This Button
                if (PlayButtonSprite.GetComponent<tk2dSpriteAnimator>() != null)
                    Destroy(PlayButtonSprite.GetComponent<tk2dSpriteAnimator>());
               
                PlayButtonSprite.SetSprite("ui_button_chrome_gray");
                LockedTextObject.SetActive(true);
                PlayTextObject.SetActive(false);
                LockedLevel.gameObject.SetActive(true);

                if ((LockedTextObject != null) && (LockedTextObject.gameObject != null))
                {
                    LockedLevel.text = LevelOfItem.Level.ToString();
                    LockedLevel.Commit();
                }
            }

            //Adjust for temporary MiniMax Y-Header Issue
            if (HeaderSprite != null && DescriptionText != null && PlayButton != null )
            {
                // A "#" alone moves the header by -60 on y, and "#25" moves it by 25. Non-numeric
                // text after "#" makes Int32.Parse throw. The description is hidden afterwards.
                if (DescriptionText.text.StartsWith("#"))
                {
                    int newHeight = -60;

                    if (DescriptionText.text.Length > 1)
                    {
                        newHeight = Int32.Parse(DescriptionText.text.Substring(1));
                    }

                    HeaderSprite.transform.Translate(new Vector3(0, newHeight, 0));
                    DescriptionText.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            PlayButtonSprite.SetSprite("lobby_100");
        }
        
        // The jackpot texts are cleared only when all three are assigned.
        if (GrandJackpotText != null && MajorJackpotText != null && MiniJackpotText != null)
        {
            GrandJackpotText.text = string.Empty;
            MajorJackpotText.text = string.Empty;
            MiniJackpotText.text = string.Empty;
        }
    }

    void PlayButton_OnClick()
    {
        FireOpenMachineEvent();
    }

    private void FireOpenMachineEvent()
    {
        if (OnPlayClicked != null)
        {
            OnPlayClicked(this, new MachineClickedEvent() { MachineName = this.MachineName, LoadType = this.LoadType, MachineLevel = this.MachineLevel });
        }
    }
    
    // Update is called once per frame
    void FixedUpdate()
    {
        // This is a hack that until we implement removing users from 
        // jackpots when they go back to the lobby we need. This is 
        // also a dangerous hack because we don't do any parsing here.
        if (IsProgressive)
        {
            Engine.User user = UserManager.Instance.User;
            // "{0:n0}" prints whole numbers with group separators, so 1234567 shows as "1,234,567"
            // under an English culture.
            MiniJackpotText.text = String.Format("{0:n0}", user.GetJackpot(MachineName, "MiniJackpot", 0));
            MajorJackpotText.text = String.Format("{0:n0}", user.GetJackpot(MachineName, "MajorJackpot", 0));
            GrandJackpotText.text = String.Format("{0:n0}", user.GetJackpot(MachineName, "GrandJackpot", 0));
        } 
    }

	/// <summary>
	/// Raises the same event as the play button, without the level check made in Start.
	/// </summary>
	public override void LaunchMachine ()
	{
        PlayButton_OnClick();
	}
}
/// <summary>
/// Event data carrying the clicked card's machine name, load type and level.
/// </summary>
public class MachineClickedEvent : EventArgs
{
    public string MachineName;
    public string LoadType;
    public int MachineLevel;
}

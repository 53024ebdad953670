using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

/// <summary>
/// The trials screen of a high roller machine: a slot per trial of the game config, whose click
/// asks for the trial's info; slots with no trial yet are locked. Its lobby, rules and play buttons
/// are wired by the game.
/// </summary>
public class AchievementDialog : MonoBehaviour
{
    public tk2dUIItem LobbyButton;
    public tk2dUIItem RulesButton;
    public tk2dUIItem PlayButton;
    public tk2dUIItem[] AchievementSlots;
    public GameObject LockedDialog;
    public tk2dTextMesh LockedText;
    public tk2dUIItem LockedCloseButton;

    public event Action<Engine.Config.Achievement> OnInfoClick;
    public event Action OnLockedClick;

    private List<Engine.Config.Achievement> achievements = new List<Engine.Config.Achievement>();

    void Awake()
    {
        for (int i = 0; i < AchievementSlots.Length; i++)
        {
            int slot = i;
            AchievementSlots[i].OnClick += () => Slot_OnClick(slot);
        }
        if (LockedCloseButton != null)
        {
            LockedCloseButton.OnClick += () => LockedDialog.SetActive(false);
        }
    }

    public void Build(User user, GameConfig config)
    {
        achievements = config.AchievementVariants.Current ?? new List<Engine.Config.Achievement>();
        if (LockedDialog != null)
        {
            LockedDialog.SetActive(false);
        }
    }

    public void ShowLockedDialog(string message)
    {
        if (LockedText != null)
        {
            LockedText.text = message;
            LockedText.Commit();
        }
        if (LockedDialog != null)
        {
            LockedDialog.SetActive(true);
        }
    }

    private void Slot_OnClick(int slot)
    {
        if (slot < achievements.Count)
        {
            if (OnInfoClick != null)
            {
                OnInfoClick(achievements[slot]);
            }
        }
        else if (OnLockedClick != null)
        {
            OnLockedClick();
        }
    }
}

/*
 * Level-up popup for a machine. Init sets the sprite and level, formats both bonuses with group
 * separators and no decimals, and plays the level-up sound. Open scales the popup up from zero
 * over half a second. OK closes it and runs OnClose once.
 */
using UnityEngine;

using System;

using Holoville.HOTween;

public class MachineLevelUpDialog : DialogView
{
    public tk2dSprite MachineImage;
    public tk2dUIItem OkButton;
    public tk2dTextMesh MachineLevelText;
    public tk2dTextMesh LevelUpBonusText;
    public tk2dTextMesh DailyBonusText;

    public Action OnClose { get; set; }

    public void Init(string machineName, int machineLevel, double levelUpBonus, double dailyBonus)
    {
        MachineImage.SetSprite(machineName);
        MachineLevelText.text = machineLevel.ToString();
        LevelUpBonusText.text = string.Format("{0:n0}", levelUpBonus);
        DailyBonusText.text = string.Format("{0:n0}", dailyBonus);
        SlotsAudioManager.Instance.Play(Resources.Load("Audio/LevelUp") as AudioClip);
    }

    public override void Open()
    {
        gameObject.transform.localScale = Vector3.zero;
        HOTween.To(gameObject.transform, 0.5f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)));
        base.Open();
    }

    private void Start()
    {
        OkButton.OnClick += OnOkClick;
    }

    private void OnOkClick()
    {
        Close();
        if (OnClose != null)
        {
            OnClose();
        }
        // OnClose is cleared after it runs, so a second click cannot fire it again.
        OnClose = null;
    }
}

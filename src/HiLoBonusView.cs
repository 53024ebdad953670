using System;
using System.Collections.Generic;
using System.IO;
using Engine;
using UnityEngine;

/// <summary>
/// Higher-or-lower bonus screen: a card shows the current value, the Hi and Lo buttons make the
/// player's choice, and a ladder of rewards marks how many choices were right.
/// </summary>
public class HiLoBonusView : BonusView, IBonusView
{
    public PlayingCard Card;
    public tk2dUIItem HiButton;
    public tk2dUIItem LoButton;
    public tk2dSprite HiButtonSprite;
    public tk2dSprite LoButtonSprite;
    public List<tk2dTextMesh> RewardTexts = new List<tk2dTextMesh>();
    public tk2dTextMesh WinText;
    public AudioClip MissSound;
    public float FlipTime = 0.5f;
    public float CompleteDelay = 3f;

    private HiLoBonusMachine Machine;

    public event Action<HiLoChoice> OnHiLoChoice;
    public event Action OnDisplayCompleted;
    public event Action OnComplete;

    void Start()
    {
        using (Stream stream = new MemoryStream(ConfigAsset.bytes))
        {
            Machine = new HiLoBonusMachine(new HiLoConfig(stream));
        }
        StateMachine = new BonusStateMachine(Machine, UserManager.Instance.User, this, GameLogic);

        HiButton.OnClick += () => Choose(HiLoChoice.Hi);
        LoButton.OnClick += () => Choose(HiLoChoice.Lo);
    }

    /// <summary>
    /// The ladder: rewards[n] is what n right choices pay.
    /// </summary>
    public void Init(List<double> rewards)
    {
        for (int i = 0; i < RewardTexts.Count; i++)
        {
            RewardTexts[i].text = i < rewards.Count ? Util.CreditFormat(rewards[i]) : string.Empty;
            RewardTexts[i].Commit();
        }
        UpdateRewards(0);
        if (WinText != null)
        {
            WinText.text = string.Empty;
            WinText.Commit();
        }
    }

    /// <summary>
    /// Turns the card to value (the first card from face down); a wrong choice plays the miss
    /// sound. OnDisplayCompleted follows once the card shows.
    /// </summary>
    public void DisplayValue(int value, bool first, bool success = true)
    {
        CardSuit suit = (CardSuit)UnityEngine.Random.Range(0, 4);
        Action show = () =>
        {
            Card.SetCard(value, suit);
            Card.FlipTo(true, DisplayCompleted, false, FlipTime);
        };
        if (first || !Card.FaceUp)
        {
            show();
        }
        else
        {
            Card.FlipTo(false, show, false, FlipTime);
        }
        if (!success && MissSound != null)
        {
            SlotsAudioManager.Instance.Play(MissSound);
        }
    }

    /// <summary>
    /// Which buttons can be pressed, and which shows as the choice made.
    /// </summary>
    public void SetButtonState(bool hiEnabled, bool loEnabled, bool hiSelected, bool loSelected)
    {
        HiButton.enabled = hiEnabled;
        LoButton.enabled = loEnabled;
        if (HiButtonSprite != null)
        {
            HiButtonSprite.color = hiEnabled || hiSelected ? Color.white : Color.gray;
        }
        if (LoButtonSprite != null)
        {
            LoButtonSprite.color = loEnabled || loSelected ? Color.white : Color.gray;
        }
    }

    /// <summary>
    /// Lights the reward of step right choices.
    /// </summary>
    public void UpdateRewards(int step)
    {
        for (int i = 0; i < RewardTexts.Count; i++)
        {
            RewardTexts[i].color = i == step ? Color.yellow : Color.white;
            RewardTexts[i].Commit();
        }
    }

    public void GameOver(double totalWinnings)
    {
        if (WinText != null)
        {
            WinText.text = Util.CreditFormat(totalWinnings);
            WinText.Commit();
        }
        GameLogic.DuckBGAudio(CompleteDelay + SlotsAudioManager.Instance.PlaySound("RewardSummaryDialog"));
        Invoke("RaiseComplete", CompleteDelay);
    }

    public void Reset()
    {
        if (Card != null)
        {
            Card.FlipTo(false, null, true, 0f);
        }
        if (WinText != null)
        {
            WinText.text = string.Empty;
            WinText.Commit();
        }
    }

    private void Choose(HiLoChoice choice)
    {
        if (OnHiLoChoice != null)
        {
            OnHiLoChoice(choice);
        }
    }

    private void DisplayCompleted()
    {
        if (OnDisplayCompleted != null)
        {
            OnDisplayCompleted();
        }
    }

    private void RaiseComplete()
    {
        if (OnComplete != null)
        {
            OnComplete();
        }
    }
}

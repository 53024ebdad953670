using System;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// A playing card that turns over: Front shows its value and suit ("card_&lt;Suit&gt;_&lt;Value&gt;"),
/// Back its back. A flip shrinks the card edge-on, swaps the face shown and opens it again.
/// </summary>
public class PlayingCard : MonoBehaviour
{
    public tk2dSprite Front;
    public tk2dSprite Back;
    public int Value = 2;
    public CardSuit Suit;

    public bool FaceUp { get; private set; }

    public void SetCard(int value, CardSuit suit)
    {
        Value = value;
        Suit = suit;
        if (Front != null)
        {
            Front.SetSprite("card_" + suit + "_" + value);
        }
    }

    /// <summary>
    /// Turns the card face up or down over time seconds (at once when instant), then calls
    /// onComplete.
    /// </summary>
    public void FlipTo(bool faceUp, Action onComplete, bool instant, float time)
    {
        FaceUp = faceUp;
        if (instant)
        {
            ShowFace();
            if (onComplete != null)
            {
                onComplete();
            }
            return;
        }

        Vector3 scale = transform.localScale;
        Sequence flip = new Sequence();
        flip.Append(HOTween.To(transform, time / 2f, new TweenParms().Prop("localScale", new Vector3(0f, scale.y, scale.z))));
        flip.AppendCallback(ShowFace);
        flip.Append(HOTween.To(transform, time / 2f, new TweenParms().Prop("localScale", scale)));
        flip.AppendCallback(() =>
        {
            if (onComplete != null)
            {
                onComplete();
            }
        });
        flip.Play();
    }

    private void ShowFace()
    {
        if (Front != null)
        {
            Front.gameObject.SetActive(FaceUp);
        }
        if (Back != null)
        {
            Back.gameObject.SetActive(!FaceUp);
        }
    }
}

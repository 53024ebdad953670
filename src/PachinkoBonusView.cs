using System;
using System.Collections;
using System.IO;
using Engine;
using UnityEngine;

/// <summary>
/// Pachinko bonus screen: the drop button lets the player drop the round's balls one at a time;
/// pegs may multiply a ball, and the bucket a ball falls in pays its prize (OnReward). The bonus
/// completes once every ball has landed.
/// </summary>
public class PachinkoBonusView : BonusView, IBonusView
{
    public PachinkoBall BallPrefab;
    public Transform DropPoint;
    public tk2dUIItem DropButton;
    public tk2dTextMesh BallsText;
    public tk2dTextMesh WinText;
    public float CompleteDelay = 2f;

    private PachinkoBonusMachine Machine;
    private double Bet;
    private int BallsLeft;
    private int BallsInPlay;
    private double Won;

    public event Action<PachinkoReward> OnReward;
    public event Action OnComplete;

    void Start()
    {
        using (Stream stream = new MemoryStream(ConfigAsset.bytes))
        {
            Machine = new PachinkoBonusMachine(new PachinkoConfig(stream));
        }
        StateMachine = new BonusStateMachine(Machine, UserManager.Instance.User, this, GameLogic);
        DropButton.OnClick += DropBall;
    }

    public void Init(double bet, int ballCount)
    {
        Bet = bet;
        BallsLeft = ballCount;
        BallsInPlay = 0;
        Won = 0;
        UpdateTexts();
    }

    public void DropBall()
    {
        if (BallsLeft <= 0)
        {
            return;
        }
        BallsLeft--;
        BallsInPlay++;
        PachinkoBall ball = (PachinkoBall)Instantiate(BallPrefab, DropPoint.position, Quaternion.identity);
        ball.View = this;
        UpdateTexts();
    }

    /// <summary>
    /// A peg plays its sound; a multiplier peg multiplies what the ball will pay.
    /// </summary>
    public void PegHit(PachinkoBall ball, PachinkoPeg peg)
    {
        peg.Hit();
        if (peg.Multiplier > 1)
        {
            ball.setMultiplier(ball.Multiplier * peg.Multiplier);
        }
    }

    /// <summary>
    /// The ball lands: its bucket's prize, times its multiplier, is paid through OnReward.
    /// </summary>
    public void BucketHit(PachinkoBall ball, PachinkoBucketArea bucket)
    {
        // The ball is destroyed only at the frame's end and may enter a next bucket first: it pays once.
        if (!ball.enabled)
        {
            return;
        }
        ball.enabled = false;
        PachinkoReward reward = Machine.GetReward(bucket.Index, Bet, ball.Multiplier);
        if (OnReward != null)
        {
            OnReward(reward);
        }
        if (reward.Reward.Name == User.CreditsResource)
        {
            Won += reward.Reward.Count;
            ball.FireText(Util.CreditFormat(reward.Reward.Count));
        }
        ball.Expire();
        Destroy(ball.gameObject);
        BallsInPlay--;
        UpdateTexts();

        if (BallsLeft == 0 && BallsInPlay == 0)
        {
            StartCoroutine(Complete());
        }
    }

    public void Reset()
    {
        BallsLeft = 0;
        BallsInPlay = 0;
        Won = 0;
        UpdateTexts();
    }

    private IEnumerator Complete()
    {
        yield return new WaitForSeconds(CompleteDelay);
        if (OnComplete != null)
        {
            OnComplete();
        }
    }

    private void UpdateTexts()
    {
        if (BallsText != null)
        {
            BallsText.text = BallsLeft.ToString();
            BallsText.Commit();
        }
        if (WinText != null)
        {
            WinText.text = Util.CreditFormat(Won);
            WinText.Commit();
        }
    }
}

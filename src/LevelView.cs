/*
 * Shows the user's level number, experience and progress bar by checking the user's Exp once per
 * second. ListenForChanges stores the user and starts the polling coroutine. Each poll asks
 * GameConfig for the level and its fill percentage, then redraws the text and the bar. When an
 * ExpandToArea on the same object resizes, its OnExpanded callback redraws at once so the fill
 * matches the new background size.
 */
using UnityEngine;
using System.Collections;
using Engine;
using Holoville.HOTween;
using System.Collections.Generic;


public class LevelView : LevelUI
{
    public tk2dSlicedSprite FillSlice;
    public tk2dSlicedSprite BackgroundSlice;
    public bool LevelNumberOnly;
    public bool IsVertical;

    private float BarWidth { get; set; }
    private float BarHeight { get; set; }

    private Engine.User User { get; set; }

    void Start()
    {
        ExpandToArea expandToArea = this.GetComponent<ExpandToArea>();
        if (expandToArea != null)
        {
            // Checks User because the expansion can happen before ListenForChanges has supplied
            // one.
            expandToArea.OnExpanded += () =>
            {
                if (User != null)
                {
                    OnExpChanged(User.Exp);
                }
            };
        }
    }

    public void ListenForChanges(User user)
    {
        User = user;
        StopCoroutine(CheckForXPUpdate());
        StartCoroutine(CheckForXPUpdate());
    }

    IEnumerator CheckForXPUpdate()
    {
        while(true)
        {
            OnExpChanged(User.Exp);
            yield return new WaitForSeconds(1);
        }
    }

    void OnDestroy()
    {
        StopCoroutine(CheckForXPUpdate());
    }

    private void OnExpChanged(double exp)
    {
        LevelWithPercentage level = GameConfig.Instance.CalculateLevelForExp(exp);
        // Finds the level after the current one; at the top level it is null and only the
        // experience is shown.
        Level nextLevel = GameConfig.Instance.Levels.Find(l => l.LevelNum == level.Level.LevelNum + 1);
        if (ExpCount != null)
        {
            // Reads as "exp/required" for the next level, or just the experience at the top level.
            ExpCount.text = Util.CreditFormat(exp, true, true, Util.DecimalFormat.NoDecimals, false) + (nextLevel != null ? "/" + Util.CreditFormat(nextLevel.RequiredExp, true, true, Util.DecimalFormat.NoDecimals, false) : "");
            ExpCount.Commit();
        }

        if (LevelText != null)
        {
            if (LevelNumberOnly)
            {
                LevelText.text = level.Level.LevelNum.ToString();
            }
            else
            {
                LevelText.text = string.Format("Level {0}", level.Level.LevelNum);
            }
        }

        FillBar(level);
    }

    /// <summary>
    /// Fill length is the background length times the level percentage, so a 300-wide background at
    /// 0.25 gives a 75-wide fill. Only one axis changes, chosen by IsVertical.
    /// </summary>
    protected override void FillBar(LevelWithPercentage level)
    {
        if (FillSlice != null)
        {
            if (!IsVertical)
            {
                FillSlice.dimensions = new Vector2(GetBarWidth() * level.Percent, FillSlice.dimensions.y);
            }
            else
            {
                FillSlice.dimensions = new Vector2(FillSlice.dimensions.x, GetBarHeight() * level.Percent);
            }
        }
    }

    /// <summary>
    /// Keeps the last measured width, so without a BackgroundSlice the stored value is used, which
    /// is 0 until first set.
    /// </summary>
    private float GetBarWidth()
    {
        if (BackgroundSlice != null)
        {
            BarWidth = BackgroundSlice.dimensions.x;
        }
        return BarWidth;
    }

    private float GetBarHeight()
    {
        if (BackgroundSlice != null)
        {
            BarHeight = BackgroundSlice.dimensions.y;
        }
        return BarHeight;
    }
}

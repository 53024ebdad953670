/*
 * Serializable marquee settings: a link reward and a level threshold value.
 */
using System;

[Serializable]
public class MarqueeRewardsConfig
{
    public double LinkReward;
    public double ShowAtLevel;

    public MarqueeRewardsConfig()
    {
    }
}

/*
 * Serializable holder for a single integer streak multiplier setting.
 */
using System;

[Serializable]
public class DailyBonusConfig
{
    public int StreakMultiplier;
}

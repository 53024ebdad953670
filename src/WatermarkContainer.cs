using System;

/// <summary>
/// One reward row of the watermark feature's overlay: what it pays and how many matches it needs.
/// </summary>
[Serializable]
public class WatermarkContainer
{
    public tk2dTextMesh RewardText;
    public tk2dSprite MatchCount;
}

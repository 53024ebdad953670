/*
 * Init writes the level number, the level's credit grant with no decimals and the new-bet notice,
 * while Start wires OK to Close; a null field just skips its part.
 */
using Engine;

/// <summary>
/// Announces a level and its credits, and, when the level opens bigger bets, says so.
/// </summary>
public class LevelUpDialog : DialogView
{
    public tk2dTextMesh LevelText;
    public tk2dTextMesh RewardText;
    public UnityEngine.GameObject NewBetObject;
    public tk2dUIItem OKButton;

    void Start()
    {
        if (OKButton != null)
        {
            OKButton.OnClick += Close;
        }
    }

    public void Init(Level level, bool hasNewBet)
    {
        if (LevelText != null)
        {
            LevelText.text = "Level " + level.LevelNum;
            LevelText.Commit();
        }
        if (RewardText != null)
        {
            RewardText.text = Util.CreditFormat(level.CreditGrant, true, false, Util.DecimalFormat.NoDecimals);
            RewardText.Commit();
        }
        if (NewBetObject != null)
        {
            // Passing false also hides a notice left active in the prefab.
            NewBetObject.SetActive(hasNewBet);
        }
    }
}

/// <summary>
/// Tells the player their win landed in the hot seat and shows the bonus credits it paid.
/// </summary>
public class HotSeatDialog : DialogView
{
    public tk2dTextMesh BonusText;
    public tk2dUIItem OKButton;

    void Start()
    {
        if (OKButton != null)
        {
            OKButton.OnClick += Close;
        }
    }

    public void Init(double bonusCredit)
    {
        if (BonusText != null)
        {
            BonusText.text = "+" + Util.CreditFormat(bonusCredit, false, false, Util.DecimalFormat.NoDecimals);
            BonusText.Commit();
        }
    }
}

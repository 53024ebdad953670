/// <summary>
/// Shows the player's place in a finished machine tournament (the top three) and the prize it paid.
/// </summary>
public class TournamentResultsDialog : DialogView
{
    private static readonly string[] Places = { "1st", "2nd", "3rd" };

    public tk2dTextMesh PlaceText;
    public tk2dTextMesh PrizeText;
    public tk2dUIItem OKButton;

    void Start()
    {
        if (OKButton != null)
        {
            OKButton.OnClick += Close;
        }
    }

    /// <summary>
    /// The place counts from 0 for the winner.
    /// </summary>
    public void Init(int place, double reward)
    {
        if (PlaceText != null)
        {
            PlaceText.text = place >= 0 && place < Places.Length ? Places[place] + " Place" : (place + 1) + "th Place";
            PlaceText.Commit();
        }
        if (PrizeText != null)
        {
            PrizeText.text = Util.CreditFormat(reward, false, false, Util.DecimalFormat.NoDecimals);
            PrizeText.Commit();
        }
    }
}

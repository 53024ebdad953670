/// <summary>
/// Touch-to-begin transition dialog that also names its trade source.
/// </summary>
public class TradeDialog : TouchToBeginTransitionDialog
{
    public string TradeSource { get; set; }
}

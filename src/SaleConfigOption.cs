/// <summary>
/// One slice of a sale's wheel ("Table" in the sale config): its weight and the extra credits it
/// gives.
/// </summary>
public class SaleConfigOption
{
    public int Weight { get; set; }
    public double PercentageDiscount { get; set; }
}

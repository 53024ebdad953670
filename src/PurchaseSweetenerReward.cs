/// <summary>
/// What one play of a purchase sweetener gives (PurchaseSweetenerWheelResult for the wheel).
/// </summary>
public class PurchaseSweetenerReward
{
}

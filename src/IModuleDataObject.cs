/// <summary>
/// The data of one module of a purchase package (currency, resources, VIP points, piggy bank,
/// scratchers...), read from the purchase config; PurchasePackageFactory builds each into its
/// IPackageModule by its exact type.
/// </summary>
public interface IModuleDataObject
{
}

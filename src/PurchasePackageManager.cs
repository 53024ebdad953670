/// <summary>
/// Options of the purchase pages' package lists.
/// </summary>
public static class PurchasePackageManager
{
    /// <summary>
    /// The expected package count passed to PurchaseManager.GetPackagesForPage.
    /// </summary>
    public static class PackageSortOption
    {
        /// <summary>
        /// No expected count: every valid package of the page, however many.
        /// </summary>
        public const int Excluded = -1;
    }
}

/*
 * Holds five player metrics with value semantics: two instances compare equal, and hash alike,
 * when all fields match. LocalFileCache.UpdateNetworkData uses this to skip unchanged data.
 */
namespace Talvirio.Api
{
    public class NetworkGameData : INetworkGameData
    {
        public System.Single TotalSpend { get; set; }
        public System.Int32 VipTier { get; set; }
        public System.Int32 Level { get; set; }
        public System.Double PayerChurnProbability { get; set; }
        public System.Double MedianWallet { get; set; }

        public override bool Equals( object obj )
        {
            if( ReferenceEquals( null, obj ) ) { return false; }
            if( ReferenceEquals( this, obj ) ) { return true; }
            // Requires the exact same runtime type, so a subclass instance never equals a base
            // instance here.
            return obj.GetType() == GetType() && Equals( (NetworkGameData)obj );
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-by-397 chain wrap on overflow instead of throwing in a
            // checked build.
            unchecked
            {
                var hashCode = TotalSpend.GetHashCode();
                hashCode = (hashCode*397) ^ VipTier;
                hashCode = (hashCode*397) ^ Level;
                hashCode = (hashCode*397) ^ PayerChurnProbability.GetHashCode();
                hashCode = (hashCode*397) ^ MedianWallet.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Reached only after the null and type checks in Equals(object), so obj is non-null.
        /// </summary>
        protected bool Equals( NetworkGameData obj )
        {
            return TotalSpend.Equals( obj.TotalSpend ) && VipTier == obj.VipTier && Level == obj.Level && PayerChurnProbability.Equals( obj.PayerChurnProbability ) && MedianWallet.Equals( obj.MedianWallet );
        }

        public static bool operator ==( NetworkGameData data1, NetworkGameData data2 )
        {
            if (System.Object.Equals(data1, data2)) return true;

            // Reached only when Object.Equals found the two unequal. The field checks below can
            // still succeed when the runtime types differ, since Equals(object) demands an exact
            // type match.
            if (System.Object.Equals(data1, null) || System.Object.Equals(data2, null)) return false;

            return data1.TotalSpend == data2.TotalSpend
                && data1.Level == data2.Level
                && data1.VipTier == data2.VipTier
                && data1.PayerChurnProbability == data2.PayerChurnProbability
                && data1.MedianWallet == data2.MedianWallet;
        }

        public static bool operator !=( NetworkGameData data1, NetworkGameData data2 )
        {
            return !(data1 == data2);
        }

        /// <summary>
        /// Takes the interface, so any INetworkGameData, such as RocketSaveRequest, can be copied
        /// into a plain instance. A null argument throws.
        /// </summary>
        public static NetworkGameData Copy(INetworkGameData other)
        {
            return new NetworkGameData
            {
                TotalSpend = other.TotalSpend,
                VipTier = other.VipTier,
                Level = other.Level,
                PayerChurnProbability = other.PayerChurnProbability,
                MedianWallet = other.MedianWallet,
            };
        
        }

    }
}

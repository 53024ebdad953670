/*
 * Immutable set of Adjust tokens, one per tracked milestone (session start, purchase, first
 * purchase, level 5, level 20, first spin, purchase attempt), plus an optional universal short
 * link that defaults to null; everything is set once by the constructor.
 */
using System;

namespace Engine {

    public class AdjustPlatformConfig {

        /// <summary>
        /// Positional arguments follow this parameter order, which differs from the property order:
        /// the session start token comes second, before the purchase token, so swapped arguments
        /// fill the wrong properties with no error.
        /// </summary>
        public AdjustPlatformConfig(string token, string sessionStartToken, string purchaseToken, string firstPurchaseToken, string level5Reached, string level20Reached, string firstSpinEver,string purchaseAttempt, string universalShortLink = null)
        {
            Token = token;
            PurchaseToken = purchaseToken;
            SessionStartToken = sessionStartToken;
            FirstPurchaseToken = firstPurchaseToken;
            Level5Reached = level5Reached;
            Level20Reached = level20Reached;
            FirstSpinEver = firstSpinEver;
            PurchaseAttempt = purchaseAttempt;
            UniversalShortLink = universalShortLink;
            
        }
        public String Token { get; private set; }
        public String PurchaseToken { get; private set; }
        public string FirstPurchaseToken { get; private set; }
        public string SessionStartToken{ get; private set; }
        public string Level5Reached { get; private set; }
        public String Level20Reached { get; private set; }
        public String FirstSpinEver { get; private set; }
        public String PurchaseAttempt { get; private set; }
        public String UniversalShortLink { get; private set; }
    }
}

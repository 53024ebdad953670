using Talvirio.Api.Responses;
using System;
using System.Collections.Generic;
using System.Net;

namespace Talvirio.Api.Requests
{
    /// <summary>
    /// This request is used to persist the user's data.  Any new keys that should not be filtered by the server must be whitelisted.
    /// </summary>
    public struct RocketSaveRequest : ITalvirioRequest, INetworkGameData
    {
        /// <summary>
        /// Only status 200 counts as success, and it returns the updated network record.
        /// </summary>
        public static readonly Dictionary<Int32, Type> Responses = new Dictionary<Int32, Type>
        {
            {(Int32)HttpStatusCode.OK, typeof(RocketNetworkResponse)}
        };

        /// <summary>
        /// All of the INetworkGameData fields used for the Edge Analytics.
        /// </summary>
        public Single TotalSpend { get; set; }
        public Int32 VipTier { get; set; }
        public Int32 Level { get; set; }
        public Double PayerChurnProbability { get; set; }
        public Double MedianWallet { get; set; }
        /// <summary>
        /// These two fields are not part of INetworkGameData, so NetworkGameData.Copy leaves them
        /// out.
        /// </summary>
        public Double PlayerCredits { get; set; }
        public String CurrentCustomerServiceId { get; set; }
    }
}

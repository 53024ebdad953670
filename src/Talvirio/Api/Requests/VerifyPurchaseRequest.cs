/*
 * Three store-specific purchase checks. Each names the MarqueePlayerId, the ProductId and a
 * decimal Price, plus that store's own proof of purchase. All three expect 204, so success is
 * reported as a NoContentResponse and any reply body is ignored.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Talvirio.Api.Responses;

namespace Talvirio.Api.Requests
{
    /// <summary>
    /// The proof here is three separate strings, UserId, ReceiptId and PurchaseToken, rather than a
    /// single receipt.
    /// </summary>
    public struct VerifyAmazonPurchaseRequest : ITalvirioRequest
    {
        public String MarqueePlayerId { get; set; }
        public String ProductId { get; set; }
        public String UserId { get; set; }
        public String ReceiptId { get; set; }
        public String PurchaseToken { get; set; }
        public Decimal Price { get; set; }

        public static readonly Dictionary<Int32, Type> Responses = new Dictionary<Int32, Type>
        {
            {(Int32)HttpStatusCode.NoContent, typeof(NoContentResponse)}
        };
    }

    /// <summary>
    /// The proof is one Receipt string.
    /// </summary>
    public struct VerifyApplePurchaseRequest : ITalvirioRequest
    {
        public String MarqueePlayerId { get; set; }
        public String ProductId { get; set; }
        public String Receipt { get; set; }
        public Decimal Price { get; set; }

        public static readonly Dictionary<Int32, Type> Responses = new Dictionary<Int32, Type>
        {
            {(Int32)HttpStatusCode.NoContent, typeof(NoContentResponse)}
        };
    }

    /// <summary>
    /// The proof is a Receipt string plus its Signature.
    /// </summary>
    public struct VerifyGooglePurchaseRequest : ITalvirioRequest
    {
        public String MarqueePlayerId { get; set; }
        public String ProductId { get; set; }
        public String Receipt { get; set; }
        public String Signature { get; set; }
        public Decimal Price { get; set; }

        public static readonly Dictionary<Int32, Type> Responses = new Dictionary<Int32, Type>
        {
            {(Int32)HttpStatusCode.NoContent, typeof(NoContentResponse)}
        };
    }
}

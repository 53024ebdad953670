/*
 * Response payloads for credit calls: adding credits returns only the new balance, while fetching
 * returns the full credit record with account and timestamps.
 */
namespace Talvirio.Api.Responses
{
    public struct AddCreditsResponse : ITalvirioResponse
    {
        public double credits { get; set; }
    }

    public struct GetCreditsResponse : ITalvirioResponse
    {
        public string id { get; set; }
        public string accountId { get; set; }
        public double credits { get; set; }
        public string createdAt { get; set; }
        public string updatedAt { get; set; }
    }
}

/*
 * Response payload for setting credits, returning the resulting credit total.
 */
namespace Talvirio.Api.Responses
{
	public struct SetCreditsResponse : ITalvirioResponse
	{
		public double credits { get; set; }
	}
}

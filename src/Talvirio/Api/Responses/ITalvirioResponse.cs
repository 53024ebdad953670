namespace Talvirio.Api.Responses
{
    /// <summary>
    /// A reply parsed from the server's JSON.
    /// </summary>
    public interface ITalvirioResponse
    {
    }

    /// <summary>
    /// A reply that carries no body.
    /// </summary>
    public struct NoContentResponse : ITalvirioResponse
    {
    }
}

using UnityEngine.Networking;

/// <summary>
/// Extension for UnityWebRequest utility class.
/// </summary>
public static class UnityWebRequestEx {
    /// <summary>
    /// Convenience method to check if a request has any error (communication or protocol), or an HTTP response code
    /// that would be considered an error (400 or higher).
    /// </summary>
    /// <param name="req">This UnityWebRequest instance.</param>
    /// <returns>False if the request has a communication or protocol error, or an HTTP error response code; true
    /// otherwise.</returns>
    public static bool IsSuccessfulRequest( this UnityWebRequest req ) {
        // Any one of these conditions fails the request. Only codes of 400 and up are rejected, so
        // a 3xx code with no error still counts as success.
        if ( req.isNetworkError || 
             !string.IsNullOrEmpty( req.error ) ||
             req.responseCode >= 400 ) {
            return false;
        }

        return true;
    }
}

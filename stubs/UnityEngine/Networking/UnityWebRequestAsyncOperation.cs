// Stand-in for the Unity engine: the operation that SendWebRequest returns. At the start of each frame
// (through the frame loop's pending operations) it looks at its request, and is done in the frame in
// which the request is seen done.
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
            Watch();
        }

        public UnityWebRequest webRequest { get; }

        // The frame loop completes the placeholder operation it is given; this one is completed here.
        private void Watch() => Runtime.CompleteLater(new AsyncOperation(), () =>
        {
            if (webRequest.isDone)
            {
                Complete();
            }
            else
            {
                Watch();
            }
        });
    }
}

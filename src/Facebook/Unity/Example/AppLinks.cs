/*
 * A Facebook SDK sample menu. One button fetches the app link the app was opened with, and a
 * second, shown only on mobile, fetches deferred app link data; both results go to HandleResult.
 */
using Facebook.Unity;
using UnityEngine;

namespace Facebook.Unity.Example {
    /// <summary>
    /// Example of using the app links API.
    /// </summary>
    class AppLinks : MenuBase {
		
        protected override void GetGui() {
            if (this.Button("Get App Link")) {
                FB.GetAppLink(this.HandleResult);
            }

            if (Constants.IsMobile) {
                if (this.Button("Fetch Deferred App Link")) {
                    FB.Mobile.FetchDeferredAppLinkData(this.HandleResult);
                }
            }
        }

    }
}

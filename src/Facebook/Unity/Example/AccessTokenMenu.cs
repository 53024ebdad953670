using Facebook.Unity;
using UnityEngine;

namespace Facebook.Unity.Example {
    /// <summary>
    /// Example of refreshing the current active access token.
    /// </summary>
    class AccessTokenMenu : MenuBase {
        protected override void GetGui() {
            if (this.Button("Refresh Access Token")) {
                // Refreshes the mobile access token; the outcome goes to the shared HandleResult.
                FB.Mobile.RefreshCurrentAccessToken(this.HandleResult);
            }
        }
    }
}

/*
 * Init step that starts a RemoteSeedConfig request whose callback stores the received config in
 * UserManager.SeedConfig.
 */
using UnityEngine;
using System.Collections;

public class LoadRemoteSeedConfig : IInitStep {
    private float timeout;

    public LoadRemoteSeedConfig (float timeoutInS) {
        this.timeout = timeoutInS;
    }

    public string GetName()
    {
        return "LoadRemoteSeedConfig";
    }

    public IEnumerator Execute() {
        RemoteSeedConfig.Request request = new RemoteSeedConfig.Request(
            delegate(RemoteSeedConfig config) {
                UserManager.Instance.SeedConfig = config;
            }
        );

        request.Start(timeout);

        // Yields one frame without waiting for the request, so SeedConfig may not yet hold this
        // config when later steps run.
        yield return null;
    }
}

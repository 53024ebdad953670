/*
 * Init step whose Execute yields the value returned by config.LoadFromWeb(timeout), so the step
 * resumes only when that value lets the runner continue.
 */
using UnityEngine;
using System.Collections;

public class LoadRemoteConfig : IInitStep {
    private RemoteConfig config;
    private float timeout;

    public LoadRemoteConfig(RemoteConfig config, float timeout) {
        this.config = config;
        this.timeout = timeout;
    }

    public string GetName()
    {
        return "LoadRemoteConfig";
    }

    public IEnumerator Execute() {
        yield return config.LoadFromWeb(timeout);
    }
}

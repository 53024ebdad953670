// Stand-in support shared by the vendor SDK stand-ins (Facebook, Prime31, MoPub, unity-webview): runs
// their callbacks on a later frame, as the SDKs answer from native code, through a hidden GameObject kept
// across scenes.
using System;
using System.Collections.Generic;
using UnityEngine;

internal sealed class VendorFrames : MonoBehaviour
{
    static VendorFrames s_runner;
    static int s_frame;
    readonly List<KeyValuePair<int, Action>> m_queue = new List<KeyValuePair<int, Action>>();

    /// <summary>Runs the action in the Update of a frame after the current one.</summary>
    public static void Later(Action action)
    {
        if (s_runner == null)
        {
            var go = new GameObject("VendorFrames");
            DontDestroyOnLoad(go);
            s_runner = go.AddComponent<VendorFrames>();
        }
        s_runner.m_queue.Add(new KeyValuePair<int, Action>(s_frame, action));
    }

    void Update()
    {
        var due = m_queue.FindAll(e => e.Key < s_frame);
        m_queue.RemoveAll(e => e.Key < s_frame);
        foreach (var entry in due)
        {
            entry.Value();
        }
    }

    void LateUpdate()
    {
        s_frame++;
    }
}

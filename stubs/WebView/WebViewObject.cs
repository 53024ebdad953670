// Stand-in for unity-webview (WebViewObject): a web view component that keeps the URL it loads, its
// margins, its visibility and the scripts it is asked to run, and reports each page start on a later
// frame; nothing is fetched or shown.
using System;
using System.Collections.Generic;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
    Action<string> m_onStarted;

    public string Url { get; private set; }
    public bool Visible { get; private set; }

    /// <summary>Left, top, right and bottom margins in pixels.</summary>
    public int[] Margins { get; private set; }

    public readonly List<string> EvaluatedScripts = new List<string>();

    public void Init(Action<string> cb = null, bool transparent = false, string ua = "", Action<string> err = null,
        Action<string> httpErr = null, Action<string> started = null, bool hooked = false, string cookies = null)
    {
        m_onStarted = started;
    }

    public void LoadURL(string url)
    {
        Url = url;
        VendorFrames.Later(() =>
        {
            if (this != null && m_onStarted != null)
            {
                m_onStarted(url);
            }
        });
    }

    public void EvaluateJS(string js)
    {
        EvaluatedScripts.Add(js);
    }

    public void SetMargins(int left, int top, int right, int bottom)
    {
        Margins = new[] { left, top, right, bottom };
    }

    public void SetVisibility(bool visible)
    {
        Visible = visible;
    }
}

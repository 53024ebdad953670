/// <summary>
/// Tells a third-party web game in the web view about the player's sound settings, through the
/// page's onSoundSettingsChanged(music, sound) when it has one.
/// </summary>
public static class HTML5Callbacks
{
    public static void OnSoundSettingsChanged(WebViewObject webView)
    {
        Engine.User user = UserManager.Instance.User;
        SendSoundSettings(webView, !user.MuteMusic, !user.MuteSound);
    }

    /// <summary>
    /// Silences the game, e.g. while the app is paused.
    /// </summary>
    public static void TurnOffSounds(WebViewObject webView)
    {
        SendSoundSettings(webView, false, false);
    }

    private static void SendSoundSettings(WebViewObject webView, bool music, bool sound)
    {
        if (webView == null)
        {
            return;
        }
        webView.EvaluateJS(string.Format("if (window.onSoundSettingsChanged) {{ window.onSoundSettingsChanged({0}, {1}); }}",
            music ? "true" : "false", sound ? "true" : "false"));
    }
}

/*
 * Builds JavaScript snippets for the host web page and receives browser info back from them. One
 * builder returns a Facebook like-button element that is inserted as the body's first child. Two
 * others load the bowser script and send a 'name|version' message to the GameObject named
 * InjectJavascriptForWeb. SetUserAgent receives that message and passes the name and version to
 * RocketAmplitude. Execute itself only yields one frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InjectJavascriptForWeb : IInitStep{
    public InjectJavascriptForWeb() {

    }

    public string GetName() {
        return "InjectJavascriptForWeb";
    }

    public IEnumerator Execute() {
        yield return null;
    }

    private string CreateInjection() {
        string injection = CreateFacebookLikeButtonInjection();

        return injection;
    }

    private string CreateFacebookLikeButtonInjection() {
        // With no like URL configured, the injection is an empty string.
        if (string.IsNullOrEmpty(PlatformConstants.FACEBOOK_LIKE_URL)) {
            return string.Empty;
        }
            
        // The URL is concatenated into a single-quoted JS string literal, and the element is
        // placed before the body's current first child.
        return "var headerElement = document.createElement('div');"+
            "headerElement.className = 'fb-like';"+
            "headerElement.setAttribute('data-href', '" + PlatformConstants.FACEBOOK_LIKE_URL + "');"+
            "headerElement.setAttribute('data-layout', 'standard');"+
            "headerElement.setAttribute('data-colorscheme', 'light');"+
            "headerElement.setAttribute('data-action', 'like');"+
            "headerElement.setAttribute('data-show-faces', 'false');"+
            "headerElement.setAttribute('data-share', 'true');"+
            "var body = document.getElementsByTagName('body')[0];"+
            "var insertionPoint = body.children[0]; "+
            "body.insertBefore(headerElement, insertionPoint);";
    }

    /// <summary>
    /// Web-player variant: retries every 20 ms until both the player handle u and bowser are
    /// defined, then sends the user agent once and stops retrying.
    /// </summary>
    private string CreateUnityWebPlayerInjection() {
        return "var jscript = document.createElement('script');"+
            "jscript.setAttribute('type', 'text/javascript');"+
            "jscript.async = true;" +
            "jscript.src = '//static-cdn.example/slots/Web/bowser.min.js';"+
            "var stag = document.getElementsByTagName('script')[0];"+
            "stag.parentNode.insertBefore(jscript, stag);"+
            "(function delayedUserAgent() {" +
            "if (typeof u !== 'undefined' && typeof bowser !== 'undefined') {"+
            "u.getUnity().SendMessage('InjectJavascriptForWeb', 'SetUserAgent', bowser.name + '|' + bowser.version);" +
            "} else {"+
                "setTimeout(delayedUserAgent, 20);" +
            "}"+
         "})();"+
         "//# sourceURL=unity-injection.js;";
    }

    /// <summary>
    /// WebGL variant: re-arms its 10-second timer whether or not it sent, so SendMessage repeats
    /// every 10 seconds once bowser and SendMessage exist.
    /// </summary>
    private string CreateUnityWebGLInjection() {
        return "var jscript = document.createElement('script');"+
            "jscript.setAttribute('type', 'text/javascript');"+
            "jscript.async = true;" +
            "jscript.src = '//static-cdn.example/slots/Web/bowser.min.js';"+
            "var stag = document.getElementsByTagName('script')[0];"+
            "stag.parentNode.insertBefore(jscript, stag);"+
            "(function delayedUserAgent() {" +
            "if (typeof bowser !== 'undefined' && typeof SendMessage !== 'undefined') {"+
            "SendMessage('InjectJavascriptForWeb', 'SetUserAgent', bowser.name + '|' + bowser.version);" +
            "}"+
            "setTimeout(delayedUserAgent, 10000);" +
        "})();"+
            "//# sourceURL=unity-injection.js;";
    }

    public void SetUserAgent(string userAgentInfo) {
        // Example: 'Firefox|99' gives name 'Firefox' and version '99'. A string without '|' is
        // ignored, and any parts after the second '|' are dropped.
        if (userAgentInfo.Contains("|")) {
            string[] splitString = userAgentInfo.Split('|');
            string browserName = splitString[0];
            string browserVersion = splitString[1];

            RocketAmplitude.Instance.setBrowserInfo(browserName, browserVersion);
        }
    }
}

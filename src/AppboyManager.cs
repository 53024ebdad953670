/*
 * Forwards user identity, custom events, attributes, email and purchases to the Appboy binding
 * through a lazily created singleton. Every forwarding method first checks IsActive and silently
 * does nothing when no AppboyConfig is available for the platform.
 */
using Engine;
using Appboy;

public class AppboyManager
{
    private static AppboyManager m_instance;
    private const string EXPERIMENT_IN_APP_MESSAGE = "AppboyInAppMessage";

    public static AppboyManager Instance { 
        get {
            if (m_instance == null) {
                m_instance = new AppboyManager();
            }
            return m_instance;
        }
    }

    /// <summary>
    /// The config is looked up again on every call, so the result follows whatever
    /// PlatformConstants returns at that moment.
    /// </summary>
    public bool IsActive() {
        var config = PlatformConstants.GetConfig<AppboyConfig>();
        if (config != null) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// In-app messaging needs both an active Appboy config and an experiment value above zero for
    /// AppboyInAppMessage; a value of 0 turns it off.
    /// </summary>
    public bool IsInAppMessagingActive() {
        if (IsActive() && 
            UserManager.Instance.GetExperiment(EXPERIMENT_IN_APP_MESSAGE) > 0) {
            return true;
        }
        return false;
    }

    public void ChangeUser(string id) {
        if (IsActive()) {
            AppboyBinding.ChangeUser(id);
        }
    }

    public void LogCustomEvent(string eventName) {
        if (IsActive()) {
            AppboyBinding.LogCustomEvent(eventName);
        }
    }

    public void SetCustomUserAttribute(string attributeKey, string attributeValue)
    {
        if (IsActive()) {
            AppboyBinding.SetCustomUserAttribute(attributeKey, attributeValue);
        }
    }

    public void SetUserEmail(string email) {
        if (IsActive()) {
            AppboyBinding.SetUserEmail(email);
        }
    }

    public void LogPurchase(string productId, string currencyCode, decimal price) {
        if (IsActive()) {
            AppboyBinding.LogPurchase(productId, currencyCode, price);
        }
    }
}

// Stand-in for the Appboy (Braze) Unity SDK (Appboy.AppboyBinding, Appboy.Models.InAppMessage): keeps
// the current user, their attributes, e-mail and push token, and the events and purchases logged.
using System.Collections.Generic;

namespace Appboy
{
    public static class AppboyBinding
    {
        public static string UserId { get; private set; }
        public static string UserEmail { get; private set; }
        public static string PushToken { get; private set; }
        public static readonly Dictionary<string, string> CustomUserAttributes = new Dictionary<string, string>();
        public static readonly List<string> CustomEvents = new List<string>();
        public static readonly List<string> Purchases = new List<string>();

        public static void ChangeUser(string userId)
        {
            UserId = userId;
        }

        public static void LogCustomEvent(string eventName)
        {
            CustomEvents.Add(eventName);
        }

        public static void SetCustomUserAttribute(string key, string value)
        {
            CustomUserAttributes[key] = value;
        }

        public static void SetUserEmail(string email)
        {
            UserEmail = email;
        }

        public static void LogPurchase(string productId, string currencyCode, decimal price)
        {
            // Each purchase is kept as one string; product "coins", price 1.99 and "USD" give
            // "coins 1.99 USD". Nothing is sent to Braze.
            Purchases.Add(productId + " " + price + " " + currencyCode);
        }

        public static void RegisterAppboyPushMessages(string registrationId)
        {
            PushToken = registrationId;
        }
    }
}

namespace Appboy.Models.InAppMessage
{
    public interface IInAppMessage
    {
        string URI { get; }
    }
}

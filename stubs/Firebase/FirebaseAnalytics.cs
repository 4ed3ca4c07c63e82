// Stand-in for Firebase Analytics (Firebase.Analytics): each call is written to the log.
using UnityEngine;

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public const string EventPurchase = "purchase";

        public static void LogEvent(string name, string parameterName, string parameterValue)
        {
            Debug.Log($"Analytics event: {name} {parameterName}={parameterValue}");
        }

        public static void SetCurrentScreen(string screenName, string screenClass)
        {
            Debug.Log($"Analytics screen: {screenName} ({screenClass})");
        }

        public static void SetUserId(string userId)
        {
            Debug.Log("Analytics user: " + userId);
        }
    }
}

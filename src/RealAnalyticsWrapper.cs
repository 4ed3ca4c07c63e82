using LorviRio;
using Firebase.Analytics;
using UnityEngine;

public class RealAnalyticsWrapper : MonoBehaviour, IAnalyticsWrapper
{

    public void LogEvent(string gameId, string v1, string v2)
    {
        FirebaseAnalytics.LogEvent(gameId, v1, v2);
    }

    public void LogScreen(string v)
    {
        // The screen name is also used as the screen class.
        FirebaseAnalytics.SetCurrentScreen(v, v);
    }

    public void StartedAdventure(Module module)
    {
        // Needs a FirebaseRPGModule on the same GameObject.
        GetComponent<FirebaseRPGModule>().AdventureStarted(module);
    }


    public void AdventureFinished(Module module, StoryProgress.Ending e, EndGameChange egc)
    {
        // A null change is counted as a loss and recorded under the id "lost".
        var endGameChangeId = egc != null ? egc.Id : "lost";
        LogEvent(module.Id, e.ToString(), endGameChangeId);
        GetComponent<FirebaseRPGModule>().AdventureFinished(module, e, endGameChangeId);
    }

    public void Purchase(string transactionID, string itemId, string itemType)
    {
        FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventPurchase, itemId, itemType);
    }
}

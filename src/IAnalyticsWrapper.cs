namespace LorviRio
{
    /// <summary>
    /// Analytics calls go through this interface, one method per kind of event.
    /// </summary>
    public interface IAnalyticsWrapper
    {
        void LogEvent(string gameId, string v1, string v2);
        void LogScreen(string v);
        void StartedAdventure(Module module);
        void AdventureFinished(Module module, StoryProgress.Ending e, EndGameChange egc);
        void Purchase(string transactionID, string itemId, string itemType);
    }
}

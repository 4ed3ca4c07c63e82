using System;
using UnityEngine;
using Firebase;
using Firebase.Analytics;
using Firebase.Database;
using Firebase.Auth;
using System.Collections.Generic;

/// <summary>
/// Signs in anonymously and loads per-adventure counters from the "adventures" node. Bumps the
/// started, finished and ending counts through transactions.
/// </summary>
public class FirebaseRPGModule : MonoBehaviour
{
    private DatabaseReference root;

    void Start()
    {
        Debug.Log("Firebase rpg module start");
        // The UI is not touched inside these continuations. Results go into Game.Me, and
        // Game.Update picks them up through PleaseUpdateStats.
        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
        {
            var dependencyStatus = task.Result;
            Debug.Log("Firebase continue with..." + dependencyStatus);
            if (dependencyStatus == Firebase.DependencyStatus.Available)
            {
                // root stays null until dependencies resolve, so AdventureStarted and
                // AdventureFinished count nothing before this step has finished.
                root = FirebaseDatabase.DefaultInstance.RootReference;

                FirebaseAuth.DefaultInstance.SignInAnonymouslyAsync().ContinueWith(task2 =>
                {
                    if (task2.IsCanceled)
                    {
                        Debug.LogError("SignInAnonymouslyAsync was canceled.");
                        return;
                    }
                    if (task2.IsFaulted)
                    {
                        Debug.LogError("SignInAnonymouslyAsync encountered an error: " + task2.Exception);
                        return;
                    }

                    Firebase.Auth.FirebaseUser newUser = task2.Result;
                    // The user id exists only after sign-in completes, so it is set here.
                    FirebaseAnalytics.SetUserId(task2.Result.UserId); //why can't I move this line to main start? firebase auth not ready >< argh
                    Debug.LogFormat("User signed in successfully: {0} ({1})",
                        newUser.DisplayName, newUser.UserId);
                    // Statistics are read only after a successful sign-in.
                    FirebaseDatabase.DefaultInstance.GetReference("adventures").GetValueAsync().ContinueWith(task3 => {
                        if (!task3.IsFaulted && task3.IsCompleted)
                        {
                            DataSnapshot snapshot = task3.Result;

                            int allStarted = 0;
                            int maxInOne = 0;
                            foreach (DataSnapshot moduleAndStatistics in snapshot.Children)
                            {
                                string moduleId = moduleAndStatistics.Key;
                                // Convert.ToInt32 turns a missing child (null Value) into 0.
                                int started = Convert.ToInt32(moduleAndStatistics.Child("started").Value);
                                int finished = Convert.ToInt32(moduleAndStatistics.Child("finished").Value);

                                var endings = new Dictionary<string, int>();
                                foreach (DataSnapshot ending in moduleAndStatistics.Child("endings").Children)
                                {
                                    string endingId = ending.Key;
                                    int value = Convert.ToInt32(ending.Value);
                                    endings.Add(endingId, value);
                                }


                                allStarted += started;
                                if (started > maxInOne)
                                {
                                    maxInOne = started;
                                }
                                Game.Me.ModuleStatistic.Add(new ModuleStatistics(moduleId, started, finished, endings));
                            }
                            foreach (var stat in Game.Me.ModuleStatistic)
                            {
                                // Popularity is relative to the most-started module, e.g. 30 of a
                                // maximum 120 gives 0.25. If every count is 0, this is 0/0, which
                                // gives NaN, and every module counts as most popular.
                                stat.Popularity = (float)stat.started / (float)maxInOne;
                                stat.IsMostPopular = stat.started == maxInOne;
                            }
                            // Set last, so Game.Update only sees a fully filled list.
                            Game.Me.PleaseUpdateStats = true;

                        }
                    });
                });
            }
            else
            {
                Debug.LogError(string.Format(
                  "Could not resolve all Firebase dependencies: {0}", dependencyStatus));
            }
        });
    }
    internal void AdventureStarted(Module module)
    {
        if (root == null)
        {
            return;
        }
        IncrementInt(root.Child("adventures").Child(module.Id).Child("started"));
    }

    internal void AdventureFinished(Module module, StoryProgress.Ending e, string endGameChangeId)
    {
        if (root == null)
        {
            return;
        }

        string moduleId = module.Id;
        IncrementInt(root.Child("adventures").Child(moduleId).Child("finished"));

        // Realtime Database keys cannot contain ".", so "end.good" becomes "end_dot_good".
        endGameChangeId = endGameChangeId.Replace(".",  "_dot_");//child cannot have "."
        IncrementInt(root.Child("adventures").Child(moduleId).Child("endings").Child(endGameChangeId));
    }

    private void IncrementInt(DatabaseReference databaseReference)
    {
        // The handler can run more than once if the value changes in between, so it derives only
        // from mutableData. A missing node starts from 0.
        databaseReference.RunTransaction(mutableData => {
            try
            {
                object sValue = mutableData.Value;
                int value = 0;
                if (sValue != null)
                {
                    value = int.Parse(sValue.ToString());
                }
                mutableData.Value = value + 1;
                return TransactionResult.Success(mutableData);
            }
            catch (Exception e)
            {
                Debug.LogError("Exception: " + e);
                // A stored value that is not numeric aborts the transaction instead of being
                // overwritten.
                return TransactionResult.Abort();
            }
        });
    }
}

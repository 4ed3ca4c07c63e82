using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// For now, this code assumes, that game has just one module - namely the full or demo module for google store.
/// This assumption may be changed later.
/// </summary>
public class ModuleStatistics {
    /// <summary>
    /// The id is same as module.Id!
    /// </summary>
    public string adventureId;
    public int started;
    public int finished;
    public Dictionary<string, int> endings;

    int mostEnding = 0;
    /// <summary>
    /// Starts at int.MaxValue so the first ending count always replaces it.
    /// </summary>
    int leastEnding = int.MaxValue;
    float averageEndings = 0;

    public ModuleStatistics(string adventureId, int started, int finished, Dictionary<string, int> endings) {
        this.adventureId = adventureId;
        this.started = started;
        this.finished = finished;
        this.endings = endings;
        int sum = 0;
        foreach (var eid in endings) {
            if (eid.Value > mostEnding) {
                this.mostEnding = eid.Value;
            }
            if (eid.Value < leastEnding) {
                this.leastEnding = eid.Value;
            }
            sum += eid.Value;
        }
        // With no endings the average stays 0, which the zero check in Difficulty catches.
        averageEndings = endings.Count == 0 ? 0 : sum / (float)endings.Count;
    }

    public bool IsMostPopular { get; set; }
    // ranges from 0 (unpopular) to 1 (most popular)
    public float Popularity { get; set; }
    // ranges from 0 (easy) to 1 (deadly)
    public float Difficulty 
    {
        get
        {
            // so if average ending is 1100 and least is 200:
            // 200/1100 = 0,18, so this adventured is easy
            // because there is an ending that players choose by mistake a lot less than other endings
            if (averageEndings == 0) {
                // No ending data at all yields a middle difficulty rather than dividing by zero.
                return 0.5f;
            }
            var ratio = leastEnding/averageEndings;
            // For example, least 200 and average 1100 give ratio 0.18 and difficulty 0.82; the
            // clamp keeps the result within 0 to 1.
            return Mathf.Clamp01(1f - ratio);
        }
    }
    
    
    public string DifficultyToWord()
    {
        // The thresholds are checked in ascending order, so each band covers from the previous
        // threshold up to its own.
        if (Difficulty < 0.5f) {
            return Game.Me.T9Gui.T("menu.difficulty.easy");
        } 
        if (Difficulty < 0.85f) {
            return Game.Me.T9Gui.T("menu.difficulty.moderate");
        } 
        if (Difficulty < 0.95f) {
            return Game.Me.T9Gui.T("menu.difficulty.hard");
        }
        return Game.Me.T9Gui.T("menu.difficulty.super-hard");
    }
}

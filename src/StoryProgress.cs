/*
 * Holds the mutable state of one playthrough: parameter progress, visited encounter ids in order,
 * chosen answer ids, seen answers and the ending reached. AddAnswer and ApplyPreEncounterChanges
 * route applicable changes through AddChange, which updates a parameter or records the ending.
 * IsDead and CanContinue evaluate that state. Serialize and Deserialize round-trip it through
 * Saver, and WrapUp records a finished run in Saver's statistics and deletes the saved progress.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;

public class StoryProgress {
	/// <summary>
	/// Set when an EndGameChange is applied; a non-null value makes IsDead true.
	/// </summary>
	EndGameChange EndGameChange;
	public Story Story;
	/// <summary>
	/// Visited encounter ids, kept unique by AddEncounter so the last entry is the current
	/// encounter.
	/// </summary>
	List<string> EncountersIds = new List<string>();
	public Dictionary<string, ParameterProgress> Parameters = new Dictionary<string, ParameterProgress>();
	public List<string> AnswersIds = new List<string>();
	public HashSet<string> SeenAnswers = new HashSet<string>();

    public StoryProgress(Story story)
    {
        Story = story;
        Parameters = new Dictionary<string, ParameterProgress>();
        EncountersIds = new List<string>();
        AnswersIds = new List<string>();
        SeenAnswers = new HashSet<string>();
        foreach (Param param in story.Preset.Parameters.Values)
        {
            Parameters.Add(param.Id, new ParameterProgress(param));
        }
    }

    internal StoryProgress CloneMe()
    {
        var clone = new StoryProgress(Story);
        foreach (var id in EncountersIds)
        {
            clone.AddEncounter(id);
        }
        foreach (var id in AnswersIds)
        {
            clone.AnswersIds.Add(id);
        }
        foreach (var kvp in Parameters)
        {
            clone.Parameters[kvp.Key] = kvp.Value.CloneMe();
        }

        return clone;
    }

    /// <summary>
    /// The answer id is recorded first. All requirements are then checked before any change is
    /// applied, so one change cannot affect whether a later change in the same answer applies. A
    /// non-Change element throws. The result maps each applied requirement to its outcome.
    /// </summary>
    internal Dictionary<RequirementWithEl, ActionTaken> AddAnswer(Answer answer )
    {
        var returnValue = new Dictionary<RequirementWithEl, ActionTaken>();
        AnswersIds.Add(answer.Id);
        var applicableChanges = new List<RequirementWithEl>();
        foreach (RequirementWithEl rac in answer.ReqsWithChanges)
        {
            if (rac.IsApplicableReqAndEl(this))
            {
                applicableChanges.Add(rac);
            }
        }
        foreach (RequirementWithEl rac in applicableChanges)
        {
            if (!(rac.BaseElement is Change))
            {
                throw new System.Exception("Changes to add in answers must have change elements.");
            }
            var applied = AddChange(rac.BaseElement as Change);
            returnValue.Add(rac, applied);
        }
        return returnValue;
    }

    /// <summary>
    /// A revisit does nothing: if the encounter id is already recorded, an empty map is returned.
    /// This must therefore run before AddEncounter for the same encounter. A requirement needs both
    /// applicability checks to pass and a Change element. Other elements are skipped, unlike in
    /// AddAnswer, where they throw.
    /// </summary>
    internal Dictionary<RequirementWithEl, ActionTaken> ApplyPreEncounterChanges(Encounter e)
    {
        var returnValue = new Dictionary<RequirementWithEl, ActionTaken>();
        if (EncountersIds.Contains(e.Id))
        {
            return returnValue;
        }
        foreach (RequirementWithEl urc in e.Requirements)
        {
            if (!urc.BaseElement.IsApplicable(this))
            {
                continue;
            }
            if (!urc.IsApplicableReqAndEl(this))
            {
                continue;
            }
            if (!(urc.BaseElement is Change))
            {
                continue;
            }
            var applied = AddChange(urc.BaseElement as Change);
            returnValue.Add(urc, applied);
        }
        return returnValue;
    }

    /// <summary>
    /// Removing first moves a revisited encounter to the end; for example, [a, b, c] plus b gives
    /// [a, c, b].
    /// </summary>
    internal void AddEncounter(string encounterId)
    {
        EncountersIds.Remove(encounterId);
        EncountersIds.Add(encounterId);
    }

    /// <summary>
    /// An ending is stored and reported as AppliedEndGameChange. Parameter changes go to the
    /// matching ParameterProgress. Encounter and text changes are reported Applied without changing
    /// state here, and any other type throws.
    /// </summary>
    private ActionTaken AddChange(Change change)
    {
        var returnValue = ActionTaken.NotApplied;
        if (change is EndGameChange)
        {
            EndGameChange = change as EndGameChange;
            return ActionTaken.AppliedEndGameChange;
        }
        else if (change is ParamChange)
        {
            var realChange = change as ParamChange;
            returnValue = Parameters[realChange.Param.Id].ApplyChange(realChange);
        }
        else if (change is EncounterChange)
        {
            returnValue = ActionTaken.Applied;
        }
        else if (change is TextChange)
        {
            returnValue = ActionTaken.Applied;
        }
        else
        {
            throw new System.Exception("Unknown change " + change);
        }
        return returnValue;
    }

    /// <summary>
    /// True when any ZeroIsDeath parameter is at or below 0, or when an ending was reached.
    /// </summary>
    internal bool IsDead()
    {
        foreach (ParameterProgress param in Parameters.Values)
        {
            if (param.Value <= 0 && param.Param.ZeroIsDeath)
            {
                return true;
            }
        }
        return EndGameChange != null;
    }
    public EndGameChange GetEndGameChange()
    {
        return EndGameChange;
    }

    /// <summary>
    /// The ending text comes first, then a localized line for each zero-death parameter, followed
    /// by its death text when one is set.
    /// </summary>
    internal string WhyDeadText()
    {
        string text = "";
        if (EndGameChange != null)
        {
            text = text + EndGameChange.Text + "\n\n";
        }
        foreach (ParameterProgress param in Parameters.Values)
        {
            if (param.Value <= 0 && param.Param.ZeroIsDeath)
            {
                text = text  + Game.Me.T9Gui.T("endGame.attributeIsZero").Replace("{0}", param.Param.Text) + "\n\n";
                if (param.Param.DeathText != null)
                {
                    text += param.Param.DeathText;
                }
            }
        }
        return text;
    }

    internal string Serialize()
    {
        var dict = new Dictionary<string, string>() { { "parameters", Json.Serialize(Parameters.ToDictionary(t => t.Value.Param.Id, t => t.Value.Serialize())) }, { "answersIds", Json.Serialize(AnswersIds) }, { "encountersIds", Json.Serialize(EncountersIds) }, { "seenAnswersIds", Json.Serialize(SeenAnswers.ToList()) } };
        string serialized = Json.Serialize(
            dict);
        Debug.Log("serialized game progress: " + serialized);
        return serialized;
    }
    
    /// <summary>
    /// Returns null for null or empty input. The parameters created from the preset are cleared and
    /// replaced by only those in the save. All four keys must be present.
    /// </summary>
    internal static StoryProgress Deserialize(string serialized, Story story)
	{
		Debug.Log("deserializing string: "+serialized);
		if (serialized == null || serialized=="") return null;
		var progress = new StoryProgress(story);
		Dictionary<string, object> json = (Dictionary<string, object>)Json.Deserialize(serialized);
		var parameters = Json.Deserialize(json["parameters"].ToString()) as Dictionary<string, object>;
        progress.Parameters.Clear();
        foreach(KeyValuePair<string, object> kvp in parameters) {
            var param = ParameterProgress.Deserialize(story, kvp);
            progress.Parameters.Add(param.Param.Id, param);
		}
		var answersIds = Json.Deserialize(json["answersIds"].ToString()) as List<object>;
		foreach(object o in answersIds)
		{
			progress.AnswersIds.Add(o.ToString());
		}
		var encountersIds = Json.Deserialize(json["encountersIds"].ToString()) as List<object>;
		foreach(object o in encountersIds)
		{
            progress.EncountersIds.Add(o.ToString());
		}

		var seenAnswersIds = Json.Deserialize(json["seenAnswersIds"].ToString()) as List<object>;
		foreach(object o in seenAnswersIds )
		{
			progress.SeenAnswers.Add(o.ToString());
		}
		return progress;
	}

	/// <summary>
	/// Before any encounter is recorded, the story's first encounter is returned.
	/// </summary>
	internal Encounter GetActualEncounter() {
		if(EncountersIds.Count > 0){
			return Story.Encounters[ EncountersIds[EncountersIds.Count - 1]] ;
		}
		return Story.FirstEncounter;
	}

	internal bool HasStarted() {
		return EncountersIds.Count > 0;
	}

	/// <summary>
	/// Only modules whose version is FullNotBought have a demo limit; with a limit of 10, the demo
	/// ends once 11 answers are recorded.
	/// </summary>
	internal bool HasDemoEnded() {
		return Story.Module.Version == Module._Version.FullNotBought && AnswersIds.Count> Config.DemoAnswerLimit;
	}

	internal bool CanContinue() {
		return !HasDemoEnded() && !IsDead();
	}

	internal bool Contains(Encounter encounter) {
		return EncountersIds.Contains(encounter.Id);
	}

	internal int GetProgressDepth() {
		return EncountersIds.Count;
	}

	/// <summary>
	/// SaveEnding must run first, because it updates the ending counts read below. Then the global
	/// finish counter and permanent parameters are saved, analytics are sent and the in-progress
	/// save is deleted. Returns whether this run's ending was new.
	/// </summary>
	internal bool WrapUp() {
		
		var returnVal = Saver.Story.SaveEnding(Story,this);
		Saver.GameProgress.GetInstance().StoryFinished();
		var egc = GetEndGameChange();
		Saver.StorySavedAttributes.Save(Story, Parameters);
		var ending = Ending.Lost;
		if(egc != null) {
			var ss = Saver.Story.GetInstance(Story.Id);
			// Counts include this run's ending, so a count of 1 means New and more than 1
			// means TheSame. With no ending the result stays Lost.
			ending = (ss.EndingsIds.ContainsKey(egc.Id) ? ss.EndingsIds[egc.Id] : 0) > 1 ? Ending.TheSame : Ending.New;
		} 
		Game.Me.ActualAnalytics.AdventureFinished(Story.Module, ending, egc);
		Saver.RemoveStoryProgress(Story.Id);
		return returnVal;
	}

	public enum Ending {
		TheSame=0, New, Lost
	}
}

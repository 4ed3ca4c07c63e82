/*
 * Models one answer the player can pick: its id, its sound and the requirement-guarded changes it
 * triggers. The constructor rejects a missing id, any element that is not a Change, and more than
 * one unconditional encounter change. IsApplicable, GetEncounter and WillBeEndGame check these
 * requirements against story progress. GetText builds the displayed label with difficulty tags.
 * For answers already clicked, with hints enabled, it also appends a summary of effects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Answer : BaseElement
{
    public readonly string Id;
    public readonly AudioClip Sound;
    public readonly List<RequirementWithEl> ReqsWithChanges;
    public readonly bool IdExplicitlyDefined;

    public Answer(string id, bool idExplicitlyDefined, string text, AudioClip sound, List<RequirementWithEl> changeRequirements) : base(text)
    {

        // The id is required because progress stores chosen answers by id, and AnswerRequirement
        // matches against it.
        if (id == null)
        {
            throw new Exception("There can't be an answer without id, all will be saved in serialized progress of player.");
        }

        IdExplicitlyDefined = idExplicitlyDefined;
        Id = id;
        Sound = sound;


        foreach (RequirementWithEl cr in changeRequirements)
        {
            if (!(cr.BaseElement is Change))
            {
                throw new Exception("All reqs with changes must base base elemens Changes: " + cr);
            }
        }

        ReqsWithChanges = changeRequirements;


        // Counts encounter changes whose requirement always holds. Among the requirement types
        // shown here, only DummyRequirement can report that, so this limits an answer to one
        // unconditional jump.
        int encountersChanges = 0;
        foreach (var rc in ReqsWithChanges)
        {
            if (rc.BaseElement is EncounterChange
                && rc.AlwaysAplicable())
            {
                encountersChanges++;
            }
        }

        if (encountersChanges > 1)
        {
            throw new Exception("An answer can have only one encounter change without requirement.");
        }

    }

    public override bool IsApplicable(StoryProgress storyProgress)
    {
        // An answer is blocked only when a change's requirement holds but the change itself cannot
        // apply. For example, a -5 ParamChangeChange on a visible param at value 3 that is not
        // zero-is-death blocks it. Changes whose requirement fails are ignored.
        foreach (var change in ReqsWithChanges)
        {
            if (change.IsApplicableOnlyReq(storyProgress)
                && !change.BaseElement.IsApplicable(storyProgress))
            {
                return false;
            }
        }
        return true;
    }

    public string GetText()
    {
        return _Text;
    }

    public string GetText(StoryProgress sp, bool alreadyClicked)
    {
        var textToReturn = "";
        // Tracks params already tagged so that each param gets at most one difficulty tag.
        var paramRecuirements = new List<Param>();
        foreach (RequirementWithEl req in ReqsWithChanges)
        {
            if (req is ParamRequirement)
            {
                ParamRequirement pr = (ParamRequirement)req;
                // Only 'more than' requirements on visible params become tags. A threshold of 4,
                // for example, yields the hard difficulty word, the translated 'for' and the
                // param's Geritive, in brackets.
                if (!paramRecuirements.Contains(pr.Param)
                    && pr.Sign == ReqSign.More
                    && pr.Param.IsVisible)
                {
                    paramRecuirements.Add(pr.Param);
                    textToReturn += "[" + pr.Value.ToDifficulty() + " " + Game.Me.T9Gui.T("test.for") + " " + pr.Param.Geritive + "] ";
                }
            }
        }
        textToReturn += Text;

        var paramChanges = new HashSet<ParamChange>();
        EndGameChange endGameChange = null;
        foreach (RequirementWithEl cr in ReqsWithChanges)
        {
            if (cr.IsApplicableReqAndEl(sp) && cr.BaseElement is ParamChange)
            {
                var pc = (ParamChange)cr.BaseElement;
                if (pc.ChangesValue() && pc.Param.IsVisible)
                {
                    // A permanent param already applied in this progress is left out of the hint,
                    // because it will not change again.
                    if (!pc.Param.IsPermanent || !sp.Parameters[pc.Param.Id].AlreadyApplied(pc))
                    {
                        paramChanges.Add(pc);
                    }
                }

            }
            // When several applicable end-game changes exist, the last one in the list wins.
            if (cr.IsApplicableReqAndEl(sp) && cr.BaseElement is EndGameChange)
            {
                endGameChange = (EndGameChange)cr.BaseElement;
            }
        }

        // Lists visible value changes as name plus value, joined by commas, or shows a translated
        // consequences word when there are none. Aggregate runs only on a non-empty set.
        var effects = " <color=grey>[" + (paramChanges.Count > 0 ? paramChanges.Select(t => t.Param.Text + " " + (t.IsNumericAndPositive() ? "+" : "") + t.TextValue()).Aggregate((i, j) => i + ", " + j) : Game.Me.T9Gui.T("ending.consequences")) + "]</color>";
        // An end-game answer replaces the effects. It shows the ending word only if saved story
        // data already holds this ending id; otherwise it shows no hint.
        if (endGameChange != null)
        {
            var already = false;
            if (Saver.Story.GetInstance(sp.Story.Id).EndingsIds.ContainsKey(endGameChange.Id))
            {
                already = true;
            }
            effects = already ? " [<color=grey>" + Game.Me.T9Gui.T("ending") + "</color>]" : "";
        }
        // Hints show only for answers already clicked with hints enabled.
        textToReturn += alreadyClicked && Saver.AreHintsEnabled() ? effects : "";
        return textToReturn;

    }

    /// <summary>
    /// Ignores progress and returns the first unconditional encounter change; the constructor
    /// ensures there is at most one.
    /// </summary>
    public Encounter GetEncounterIfAlwaysApplicable()
    {
        foreach (var req in ReqsWithChanges)
        {
            if (req.AlwaysAplicable() && req.BaseElement is EncounterChange)
            {
                return ((EncounterChange)req.BaseElement).Encounter;
            }
        }
        return null;
    }

    internal Encounter GetEncounter(StoryProgress storyProgress)
    {
        RequirementWithEl cr = null;
        foreach (var req in ReqsWithChanges)
        {
            if (req.IsApplicableReqAndEl(storyProgress)
                && req.BaseElement is EncounterChange)
            {
                // A conditional encounter change overrides the unconditional default regardless of
                // list order, and among conditional ones the last applicable wins. The default is
                // used only when no conditional change applies.
                if (cr == null || !req.AlwaysAplicable())
                {
                    cr = req;
                }
            }
        }
        if (cr == null)
        {
            return null;
        }
        // Delegates to the change, so an EncounterChange subclass can choose the encounter from
        // progress.
        return ((EncounterChange)cr.BaseElement).GetEncounter(storyProgress);
    }

    internal bool WillBeEndGame(StoryProgress storyProgress)
    {
        foreach (var req in ReqsWithChanges)
        {
            if (req.IsApplicableReqAndEl(storyProgress) && req.BaseElement is EndGameChange)
            {
                return true;
            }
        }
        return false;
    }

    public override bool IsAlwaysAplicable()
    {
        // Checks only the changes' own applicability, not their requirements.
        return ReqsWithChanges.All(t => t.BaseElement.IsAlwaysAplicable());
    }

    public override bool AnythingToSayAfterClicked()
    {
        throw new NotImplementedException("Where is it used.");
    }
}

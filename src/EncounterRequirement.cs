/*
 * Requirements that depend on whether an encounter is part of the story progress, plus negated
 * variants for encounters and answers. None of them is always applicable, and none adds condition
 * text.
 */
using System.Linq;

public class EncounterRequirement : RequirementWithEl
{
    public readonly Encounter Encounter;

    public EncounterRequirement(Encounter encounter, BaseElement item) : base(item)
    {
        Encounter = encounter;
    }

    public override bool AlwaysAplicable()
    {
        return false;
    }

    public override bool IsApplicableOnlyReq(StoryProgress storyProgress)
    {
        return storyProgress.Contains(Encounter);
    }

    internal override string GetText(bool withColors = true)
    {
        return "";
    }
}

/// <summary>
/// Holds when the given answer has not been chosen.
/// </summary>
public class NotAnswerRequirement<T> : AnswerRequirement
{

    public NotAnswerRequirement(Answer answer, BaseElement item) : base(answer, item)
    {
    }

    public override bool IsApplicableOnlyReq(StoryProgress storyProgress)
    {
        return !base.IsApplicableOnlyReq(storyProgress);
    }

}

public class NotEncounterRequirement : EncounterRequirement
{

    public NotEncounterRequirement(Encounter encounter, BaseElement item) : base(encounter, item)
    {
    }

    /// <summary>
    /// Holds when the encounter is not in the progress.
    /// </summary>
    public override bool IsApplicableOnlyReq(StoryProgress storyProgress)
    {
        return !base.IsApplicableOnlyReq(storyProgress);
    }

}

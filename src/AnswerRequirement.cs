using System.Linq;

/// <summary>
/// Changes of el will be applied when user chose specified answer.
/// </summary>
public class AnswerRequirement : RequirementWithEl
{

    public readonly Answer Answer;

    public AnswerRequirement(Answer answer, BaseElement item) : base(item)
    {
        Answer = answer;
    }

    public override bool AlwaysAplicable()
    {
        return false;
    }

    public override bool IsApplicableOnlyReq(StoryProgress storyProgress)
    {
        // Matches by id, so answers that share an id count as one.
        return storyProgress.AnswersIds.Any(t => t == Answer.Id);

    }

    internal override string GetText(bool withColors = true)
    {
        return "";
    }
}

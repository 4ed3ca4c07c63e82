/*
 * Requiremnt to show info that text has change when user choose some answer.
 */
using UnityEngine;

/// <summary>
/// A requirement whose own condition always holds, used to attach an element with no condition.
/// </summary>
public class DummyRequirement : RequirementWithEl
{

    public DummyRequirement(BaseElement item) : base(item)
    {
    }

    /// <summary>
    /// Whether it always applies depends on the element: an Answer or Change decides for itself,
    /// and any other element counts as always applicable.
    /// </summary>
    public override bool AlwaysAplicable()
    {
        if (BaseElement is Answer)
        {
            return ((Answer)BaseElement).IsAlwaysAplicable();
        }
        else if (BaseElement is Change)
        {
            return ((Change)BaseElement).IsAlwaysAplicable();
        }
        return true;
    }


    public override bool IsApplicableOnlyReq(StoryProgress storyProgress)
    {
        return true;
    }

    internal override string GetText(bool withColors = true)
    {
        return "";
    }
}

/*
 * A base element that only adds extra text to an encounter; it is always applicable and has
 * nothing to say after a click.
 */
using UnityEngine;

// To add text to encounter.
public class AdditionalText : BaseElement
{

    public AdditionalText(string text) : base(text)
    {
    }

    public override bool IsApplicable(StoryProgress storyProgress)
    {
        return true;
    }

    public override bool IsAlwaysAplicable()
    {
        return true;
    }

    public override bool AnythingToSayAfterClicked()
    {
        return false;
    }
}

/*
 * Builds the text and image elements the player sees for one requirement-guarded change after an
 * answer, depending on whether that change took effect. Each instance pairs a name and an applied
 * flag with an optional builder delegate. ShowForUser runs that builder and reports whether it
 * produced anything. Applied and NotAppliedPermanent build elements from the requirement's base
 * element and the current story progress. AppliedEndGameChange and NotApplied have no builder, so
 * they show nothing.
 */
using System;
using System.Collections.Generic;


public class ActionTaken
{
    /// <summary>
    /// Set to true by Applied and AppliedEndGameChange, and to false by the two not-applied
    /// instances.
    /// </summary>
    public readonly bool IsApplied;
    /// <summary>
    /// Builds the display elements for a requirement in a given progress; null means this outcome
    /// has nothing to display.
    /// </summary>
    public readonly Func<RequirementWithEl, StoryProgress, List<Element>> GetElements;

    public readonly string Name;

    public bool ShowForUser(RequirementWithEl rc, StoryProgress sp)
    {
        // A missing builder counts as nothing to show rather than as an error.
        if (GetElements == null) return false;

        // The builder runs in full only to test whether its list is non-empty.
        return GetElements(rc, sp).Count > 0;

    }

    public ActionTaken(string name, bool isApplied, Func<RequirementWithEl, StoryProgress, List<Element>> getElements)
    {
        this.Name = name;

        IsApplied = isApplied;

        this.GetElements = getElements;
    }

    /// <summary>
    /// Standard answer apply, we show text for requirement and infor about parameter gains.
    /// </summary>
    public static readonly ActionTaken
        Applied = new ActionTaken("applied",
            true,
            (rc, sp) =>
            {
                var elementsToShow = new List<Element>();
                // A change guarded by a param requirement first gets the bracketed condition from
                // ParamRequirement.GetText, but only when the change itself has text.
                if (rc is ParamRequirement && rc.BaseElement is Change)
                {
                    if (!string.IsNullOrEmpty(rc.BaseElement.Text))
                    {
                        elementsToShow.Add(new Element.Text(rc.GetText()));
                    }
                }
                if (rc.BaseElement is ParamChange)
                {
                    var pc = ((ParamChange)rc.BaseElement);
                    // Invisible params add neither an icon nor a value line.
                    if (pc.Param.IsVisible)
                    {
                        elementsToShow.Add(new Element.Image(pc.Param.Sprite));
                        string textToAdd = "";
                        if (rc.BaseElement is ParamChangeChange)
                        {
                            var ppc = rc.BaseElement as ParamChangeChange;
                            // For a relative change, a Value of 3 gives the coloured name followed
                            // by '+3', and -2 gives '-2'. The plus is added only for positive
                            // numeric values, because named values come from TextValue without a
                            // sign. The colour follows the sign of Value.
                            textToAdd = pc.Param.Text.SetColor(pc.Param.TextColor) + " " + ((ppc.IsNumericAndPositive() ? "+" : "") + ppc.TextValue()).SetColor(Config.GetPositiveNegativeNeutralColors(ppc.Value));
                        }
                        else if (rc.BaseElement is ParamChangeSet)
                        {
                            var ppc = rc.BaseElement as ParamChangeSet;
                            int currentValue = sp.Parameters[pc.Param.Id].Value;
                            // The colour reflects the effect of the set, not its target. For
                            // example, setting 5 when the current value is 8 gives a gain of -3
                            // and the negative colour.
                            int gain = ppc.ValueSet - currentValue;
                            textToAdd = pc.Param.Text.SetColor(pc.Param.TextColor) + " => " + ppc.TextValue().SetColor(Config.GetPositiveNegativeNeutralColors(gain));
                        }
                        else
                        {
                            // Any ParamChange subclass other than the two handled above is
                            // rejected.
                            throw new Exception("Unknown base element: " + rc.BaseElement.GetType());
                        }
                        elementsToShow.Add(new Element.Text(textToAdd));
                    }
                }

                // The change's own text closes the list, after any condition and param line.
                if (!string.IsNullOrEmpty(rc.BaseElement.Text))
                {
                    elementsToShow.Add(new Element.Text(rc.BaseElement.Text));
                }

                return elementsToShow;
            });

    /// <summary>
    /// With no builder, ShowForUser returns false for this outcome.
    /// </summary>
    public static readonly ActionTaken AppliedEndGameChange = new ActionTaken("appliedEndGameChange", true, null);

    /// <summary>
    /// With no builder, ShowForUser returns false for this outcome.
    /// </summary>
    public static readonly ActionTaken NotApplied = new ActionTaken("notApplied", false, null);

    /// <summary>
    /// If after repeating the answer step, nothing changes, we say that is is permanent.
    /// </summary>
    public static readonly ActionTaken NotAppliedPermanent = new ActionTaken("notAppliedPermanent", false,
        (rc, sp) =>
        {
            var elementsToShow = new List<Element>();

            var paramChange = rc.BaseElement as ParamChange;

            // Invisible params produce an empty list.
            if (paramChange.Param.IsVisible)
            {

                if (rc is ParamRequirement && rc.BaseElement is Change)
                {
                    elementsToShow.Add(new Element.Text(rc.GetText().SetColor(Config.Colors.NotAvailable)));
                }
                if (rc.BaseElement is ParamChange)
                {

                    elementsToShow.Add(new Element.Image(paramChange.Param.Sprite));
                    if (rc.BaseElement is ParamChangeChange)
                    {
                        var ppc = rc.BaseElement as ParamChangeChange;
                        // Unlike Applied, the whole line is greyed with the not-available colour,
                        // including the translated already-applied note. The plus sign also has
                        // spaces around it. The change's own text is not added.
                        elementsToShow.Add(new Element.Text((paramChange.Param.Text + (ppc.IsNumericAndPositive() ? " + " : "") + ppc.TextValue() + "\n" + Game.Me.T9Gui.T("permanentParam.alreadyApplied")).SetColor(Config.Colors.NotAvailable)));
                    }
                    else if (rc.BaseElement is ParamChangeSet)
                    {
                        var ppc = rc.BaseElement as ParamChangeSet;
                        elementsToShow.Add(new Element.Text((paramChange.Param.Text + " => " + ppc.TextValue() + "\n" + Game.Me.T9Gui.T("permanentParam.alreadyApplied")).SetColor(Config.Colors.NotAvailable)));
                    }
                    else
                    {
                        throw new Exception("Unknown base element: " + rc.BaseElement.GetType());
                    }
                }

            }
            return elementsToShow;
        });

}

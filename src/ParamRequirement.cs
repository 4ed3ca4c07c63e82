/*
 * A condition that compares a param's current value with a threshold using a ReqSign, with a
 * bracketed label for visible params.
 */
using System;

public class ParamRequirement : RequirementWithEl
{
    public readonly Param Param;

    public readonly ReqSign Sign;

    public readonly Int32 Value;

    public ParamRequirement(Param param, ReqSign sign, int value, BaseElement item) : base(item)
    {
        Param = param;
        Sign = sign;
        Value = value;

    }

    public override bool AlwaysAplicable()
    {
        return false;
    }

    internal override string GetText(bool withColors = true)
    {
        if (Param.IsVisible)
        {
            string textToRet = Param.Text + " " + Sign.Text + " " + Param.TextForValue(Value);
            if (withColors)
            {
                // Red for less-than, not-equal and equal-to-zero; green for everything else.
                string color = Sign == ReqSign.Less ? "red" : "green";
                if ((Sign == ReqSign.Equal && Value == 0) || Sign == ReqSign.NotEqual)
                {
                    color = "red";
                }
                textToRet = textToRet.SetColor(color);
            }
            // The label comes out as the param name, sign and value in brackets, followed by a
            // colon, and is prefixed to the texts it guards. Invisible params give an empty label.
            return "[" + textToRet + "]: ";
        }
        return "";
    }

    public override bool IsApplicableOnlyReq(StoryProgress storyProgress)
    {
        bool applicable = false;
        // Scans every parameter's progress for a matching id; if none matches, the requirement
        // fails.
        foreach (ParameterProgress el in storyProgress.Parameters.Values)
        {
            if (el.Param.Id == Param.Id && Sign.IsApplicable(el.Value, Value))
            {
                applicable = true;
            }
        }
        return applicable;
    }
}

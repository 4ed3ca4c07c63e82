/*
 * Defines the effects an answer can trigger: moving to an encounter, ending the game, changing or
 * setting a param, and showing plain text. A Change has something to say after a click whenever
 * its translated text is not null. ParamChange adds the target param, a change id, and members for
 * display and for computing the new value. ParamChangeChange adds a delta, while ParamChangeSet
 * replaces the value. A param change on a permanent param must have a change id.
 */
using System;
using UnityEngine;

public abstract class Change : BaseElement
{
    /// <summary>
    /// Text can be null.
    /// </summary>
    public Change(string text, Sprite customBg) : base(text, customBg)
    {
    }

    public override bool AnythingToSayAfterClicked()
    {
        // Text may be null for changes; null means there is nothing to say.
        return _Text != null;
    }
}

public class EncounterChange : Change
{

    public readonly Encounter Encounter;

    public EncounterChange(Encounter encounter, Sprite customBg, string text = null) : base(text, customBg)
    {
        Encounter = encounter;

    }


    public override bool IsApplicable(StoryProgress storyProgress)
    {
        return true;
    }

    public override bool IsAlwaysAplicable()
    {
        return true;
    }


    /// <summary>
    /// Virtual so that subclasses can pick the encounter from progress; this version returns the
    /// fixed one.
    /// </summary>
    internal virtual Encounter GetEncounter(StoryProgress storyProgress)
    {
        return Encounter;
    }
}

public class EndGameChange : Change
{

    /// <summary>
    /// Key of the ending; Answer.GetText looks it up among the endings saved for the story.
    /// </summary>
    public readonly string Id;

    public EndGameChange(string id, string text, Sprite customBg) : base(text, customBg)
    {
        Id = id;
    }


    public override bool IsApplicable(StoryProgress storyProgress)
    {
        return true;
    }

    public override bool IsAlwaysAplicable()
    {
        return true;
    }
}

/// <summary>
/// Change to a param.
/// </summary>
public abstract class ParamChange : Change
{
    public readonly Param Param;

    /// <summary>
    /// Required for permanent params, which the constructor enforces.
    /// </summary>
    public readonly string ChangeId;

    internal abstract bool ChangesValue();

    internal abstract string GetTextWithValue(bool colorize = false);

    /// <summary>
    /// Maps the current value to the value after the change.
    /// </summary>
    internal abstract int ApplyValue(int value);

    internal abstract string TextValue();

    internal abstract bool IsNumericAndPositive();

    public ParamChange(Param param, string text, Sprite customBg, string changeId = null) : base(text, customBg)
    {
        if (param.IsPermanent && changeId == null)
        {
            throw new Exception("ParamChange of permanent param " + param.ToString() + " must have changeId.");
        }

        Param = param;
        ChangeId = changeId;
    }

    /// <summary>
    /// Param changes always report something to say after a click, even when their text is null.
    /// </summary>
    public override bool AnythingToSayAfterClicked()
    {
        return true;
    }
}

/// <summary>
/// Param Change Change
/// </summary>
public class ParamChangeChange : ParamChange
{
    public readonly int Value;
    public ParamChangeChange(Param param, int value, string text, Sprite customBg, string changeId = null) : base(param, text, customBg, changeId)
    {
        Value = value;
    }

    public override bool IsApplicable(StoryProgress storyProgress)
    {

        var paramPr = storyProgress.Parameters[Param.Id];
        // A negative delta passes only if the value stays at zero or above, unless the param is
        // zero-is-death or invisible. For example, value 3 with -3 passes but with -4 fails.
        // Increases always pass.
        bool canChange = Value >= 0 || paramPr.Value >= -Value || paramPr.Param.ZeroIsDeath || !Param.IsVisible;
        return canChange;
    }

    public override bool IsAlwaysAplicable()
    {
        // The same test without progress: a negative delta on a visible param that is not
        // zero-is-death is never always applicable.
        return Value >= 0 || Param.ZeroIsDeath || !Param.IsVisible;
    }

    public override string ToString()
    {
        return "Param Change for " + Param.ToString() + " with: " + Value;
    }

    internal override bool ChangesValue()
    {
        // A zero delta counts as no change, which keeps it out of answer hints.
        return Value != 0;
    }

    internal override string GetTextWithValue(bool colorize = false)
    {
        var textToRet = Text + " " + (IsNumericAndPositive() ? "+" : "") + TextValue();
        if (colorize)
        {
            // The colour follows the sign; a zero delta gets the negative colour.
            textToRet = textToRet.SetColor(Value > 0 ? Config.Colors.PositiveEffect : Config.Colors.NegativeEffect);
        }
        return textToRet;
    }

    internal override int ApplyValue(int value)
    {
        return value + Value;
    }

    internal override string TextValue()
    {
        // A value that has an entry in the param's ValueNames is shown by that entry's Key instead
        // of the number.
        if (Param.ValueNames.ContainsKey(Value))
        {
            return Param.ValueNames[Value].Key;
        }
        else
        {
            return Value.ToString();
        }
    }

    internal override bool IsNumericAndPositive()
    {
        // Named values never get a plus sign, because their text is not a number.
        return Value > 0 && !Param.ValueNames.ContainsKey(Value);
    }

}

/// <summary>
/// Param Change Set
/// </summary>
public class ParamChangeSet : ParamChange
{
    public readonly int ValueSet;
    public ParamChangeSet(Param param, int value, string text, Sprite customBg, string changeId = null) : base(param, text, customBg, changeId)
    {
        ValueSet = value;
    }


    public override bool IsApplicable(StoryProgress storyProgress)
    {
        // A set can always apply, whatever the current value.
        return true;
    }

    public override bool IsAlwaysAplicable()
    {
        return true;
    }


    public override string ToString()
    {
        return "Param Set for " + Param.ToString() + " with: " + ValueSet;
    }

    internal override bool ChangesValue()
    {
        // Counts as a change even when it sets the value the param already has.
        return true;
    }

    internal override string GetTextWithValue(bool colorize = false)
    {
        var textToRet = Text + " => " + TextValue();
        if (colorize)
        {
            // Always uses the positive colour, because a set has no sign.
            textToRet = textToRet.SetColor(Config.Colors.PositiveEffect);
        }
        return textToRet;
    }

    internal override int ApplyValue(int value)
    {
        // The current value is ignored.
        return ValueSet;
    }

    internal override string TextValue()
    {
        if (Param.ValueNames.ContainsKey(ValueSet))
        {
            return Param.ValueNames[ValueSet].Key;
        }
        else
        {
            return ValueSet.ToString();
        }
    }

    internal override bool IsNumericAndPositive()
    {
        return ValueSet > 0 && !Param.ValueNames.ContainsKey(ValueSet);
    }
}


/// <summary>
/// Change to display text.
/// </summary>
public class TextChange : Change
{
    public TextChange(string text, Sprite customBg) : base(text, customBg)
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
}

/*
 * Defines a story parameter with translated labels, a start value, zero-is-death and permanence
 * flags, and optional names for particular values. Each ParamChange that targets it is registered
 * once. Registration also adds the deltas of relative changes into MaxValue. Helpers return the
 * display text for a value, the colour and suffix for the param's kind, and its visibility.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Param
{
    public readonly string Id;
    public readonly string Text;
    public readonly int StartValue;
    public readonly Sprite Sprite;
    public readonly bool ZeroIsDeath;
    public readonly string Desc;
    public readonly string Geritive;
    public readonly string DeathText;
    public readonly bool IsPermanent;
    /// <summary>
    /// Sum of registered ParamChangeChange deltas, starting at 0; sets are not counted. For
    /// example, +2, +3 and -1 give 4.
    /// </summary>
    public Int32 MaxValue = 0;

    /// <summary>
    /// Maps a value to a pair whose Key is the display name for that value.
    /// </summary>
    public Dictionary<int, KeyValuePair<string, string>> ValueNames;

    internal string TextForValue(int value)
    {
        if (ValueNames.ContainsKey(value))
        {
            return ValueNames[value].Key;
        }
        else
        {
            return value.ToString();
        }
    }

    public HashSet<ParamChange> RegisteredChanges = new HashSet<ParamChange>();

    public Param(
        string id,
        string text,
        int startValue,
        Sprite sprite,
        bool zeroIsDeath,
        string desc,
        string geritive,
        string deathText,
        bool isPermanent,
        Dictionary<int, KeyValuePair<string, string>> valueNames
    )
    {
        IT9 t9 = Game.Me.T9Game;
        Sprite = sprite;
        Id = id;
        Text = t9.T(text);
        StartValue = startValue;
        ZeroIsDeath = zeroIsDeath;
        Desc = t9.T(desc);
        Geritive = t9.T(geritive);
        // Unlike the other strings, DeathText is stored untranslated.
        DeathText = deathText;
        IsPermanent = isPermanent;
        ValueNames = valueNames;
    }

    internal void RegisterChange(ParamChange ch)
    {
        // Rejects changes that target another param.
        if (ch.Param != this) throw new Exception("Don't register changes that are not for me.");

        if (ch is ParamChangeChange)
        {
            MaxValue += ((ParamChangeChange)ch).Value;
        }

        if (!RegisteredChanges.Add(ch))
        {
            throw new Exception("Change " + ch.ToString() + " already registered.");
        }
    }

    internal virtual string ShowAdditionalText()
    {
        if (IsPermanent)
        {
            // Permanence takes precedence over zero-is-death, both here and in TextColor.
            return " - " + Game.Me.T9Gui.T("atribute.permanent").SetColor(TextColor);
        }
        else if (ZeroIsDeath)
        {
            return " - " + Game.Me.T9Gui.T("param.deathDesc").SetColor(TextColor);
        }
        return "";
    }

    public string TextColor
    {
        get
        {
            if (IsPermanent) return Config.Colors.Permanent;
            if (ZeroIsDeath) return Config.Colors.ZeroIsDeath;
            else return Config.Colors.Normal;
        }
    }

    public virtual bool IsVisible
    {
        get
        {
            return true;
        }
    }

    public override string ToString()
    {
        return "Param: " + Id + " visible: " + IsVisible + ", permanent: " + IsPermanent;
    }
}

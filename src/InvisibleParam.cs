/*
 * A hidden param with no text, sprite, description or value names, so it never appears in hints or
 * requirement labels; it keeps only its id, start value, death and permanence settings.
 */
using System.Collections.Generic;

public class InvisibleParam : Param
{
    public InvisibleParam(string id, bool zeroIsDeath, string deathText, int startValue, bool isPermanent) : base(id, null, startValue, null, zeroIsDeath, null, null, deathText, isPermanent, new Dictionary<int, KeyValuePair<string, string>>())
    {
    }

    public override bool IsVisible
    {
        get
        {
            return false;
        }
    }
}

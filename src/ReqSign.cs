/*
 * Pairs a display symbol with an int predicate for each comparison operator, shared as four static
 * instances; FromString maps a keyword such as "less" to one of them.
 */
using System;

public class ReqSign {
    public readonly Func<int, int, bool> IsApplicable;
    public readonly string Text;

    public static ReqSign FromString(string theString) {
        switch (theString) {
            case "more": return More;
            case "less": return Less;
            case "equal": return Equal;
            case "notEqual": return NotEqual;
        }
        // Any keyword other than the four listed, including different casing, throws.
        throw new NotImplementedException("There is no implementation for sign: " + theString);
    }

    private ReqSign(string text, Func<int, int, bool> isApplicableFunc) {
        IsApplicable = isApplicableFunc;
        Text = text;
    }

    /// <summary>
    /// IsApplicable compares the first argument with the second, so More.IsApplicable(5, 3) is true
    /// and Less.IsApplicable(5, 3) is false.
    /// </summary>
    public readonly static ReqSign More = new ReqSign(">", (v1, v2) => v1 > v2);
    public readonly static ReqSign Less = new ReqSign("<", (v1, v2) => v1 < v2);
    public readonly static ReqSign Equal = new ReqSign("=", (v1, v2) => v1 == v2);
    public readonly static ReqSign NotEqual = new ReqSign("=/=", (v1, v2) => v1 != v2);
}

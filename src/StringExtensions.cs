/*
 * Extension wrappers that capitalise the first character via StringUtils, and wrap text in a
 * rich-text color tag unless color is null.
 */
using UnityEngine;

public static class StringExtensions {
    public static string FirstToUpper(this string s) {
        return StringUtils.FirstCharToUpper(s);
    }

    public static string SetColor(this string s, string color) {
        var result = s;
        if(color != null) {
            result = "<color=" + color + ">" + s + "</color>";
        }
        return result;
    }
}

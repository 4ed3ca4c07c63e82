/*
 * String helpers that capitalise only the first character, leaving null or empty input as is, and
 * URL-escape text with spaces encoded as %20 rather than +.
 */
using UnityEngine;
using System.Linq;

public static class StringUtils {
    public static string FirstCharToUpper(this string input) {
        var result = input;
        if(!string.IsNullOrEmpty(input)) {
            var letter = input.First();
            result = letter.ToString().ToUpper() + input.Substring(1);
        }
        return result;
    }

    public static string EscapeString(this string @in) {
        return WWW.EscapeURL(@in).Replace("+", "%20");
    }
}

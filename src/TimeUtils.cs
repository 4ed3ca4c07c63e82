/*
 * Formats a duration as a whole count of its largest fitting unit, followed by a translated unit
 * key, such as 3 plus the translation of "time.days".
 */
using System;
using UnityEngine;

public class TimeUtils {
    public static string Timespan(TimeSpan span, IT9 t9) {
        int fin = 0;
        string time = "";
        // Years and months count as 365 and 30 days, so 400 days gives 1 and "time.year", while
        // exactly 30 days falls through to "time.days".
        if (span.Days > 365) {
            fin = (span.Days / 365);
            time = "time." + (fin == 1 ? "year" : "years");
        } else if (span.Days > 30) {
            fin = (span.Days / 30);
            time = "time." + (fin == 1 ? "month" : "months");
        } else if (span.Days > 1) {
            fin = (span.Days);
            time = "time.days";
        } else if ((int)span.TotalHours > 1) {
            fin = ((int)span.TotalHours);
            time = "time.hours";
        } else if ((int)span.TotalMinutes > 1) {
            fin = ((int)span.TotalMinutes);
            time = "time.minutes";
        } else if ((int)span.TotalSeconds >= 0) {
            fin = ((int)span.TotalSeconds);
            time = fin == 1 ? "time.second" : "time.seconds";
        }
        return fin + " " + t9.T(time);
    }
}

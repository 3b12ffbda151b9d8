/*
 * Turns an integer into an English ordinal string by testing the last digits of its decimal text.
 * Endings 11, 12 and 13 are checked before 1, 2 and 3.
 */
using System;
using UnityEngine;

public static class IntegerExtensions
{
    public static string DisplayWithSuffix(this int num)
    {
        // This check comes first so 111 gives "111th", not "111st".
        if (num.ToString().EndsWith("11"))
            return num.ToString() + "th";
        if (num.ToString().EndsWith("12"))
            return num.ToString() + "th";
        if (num.ToString().EndsWith("13"))
            return num.ToString() + "th";
        if (num.ToString().EndsWith("1"))
            return num.ToString() + "st";
        if (num.ToString().EndsWith("2"))
            return num.ToString() + "nd";
        if (num.ToString().EndsWith("3"))
            return num.ToString() + "rd";

        return num.ToString() + "th";
    }
}

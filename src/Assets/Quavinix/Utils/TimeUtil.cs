/*
 * Formats DateTime values through composite format strings and measures the span between two dates
 * in whole units. The TimeFormat overload looks up a specifier in GetTimeFormat and forwards it to
 * the string overload. Each unit has two readings: the Get...Remaining methods return a single
 * TimeSpan component, while the GetTotal...Remaining variants round the whole span to the nearest
 * integer. Spans are end minus start, so a start later than end gives negative values.
 */
using UnityEngine;
using System;

namespace Quavinix
{
public static class TimeUtil
{
public enum TimeFormat
{
    //System.DateTime Format for Double-Quoted Strings
    //source: https://msdn.microsoft.com/en-us/library/system.globalization.datetimeformatinfo.aspx
    ShortTime,
    ShortDate,
    LongTime,
    LongDate,
    LongDate_ShortTime,
    FullDateTime,
    ShortDate_ShortTime,
    ShortDate_LongTime,
    MonthDay,
    YearMonth,
    RFC1123,
    SortableDateTime,
    UniversalSortableDateTime,
    DayOfWeek,
    AbbreviatedDayOfWeek,
    DayOfMonth,
    MonthNumber,
    Month,
    AbbreviatedMonth
}

/// <summary>
/// The format is a composite string with the time as argument {0}, formatted with the current
/// culture; a string without {0} comes back unchanged.
/// </summary>
static public string GetTimeFormatted(System.DateTime time, string format)
{
    return string.Format(format, time);
}

static public string GetTimeFormatted(System.DateTime time, TimeFormat format)
{
    return GetTimeFormatted(time, GetTimeFormat(format));
}

/// <summary>
/// Returns only the seconds component of the span, 0 to 59 in magnitude; e.g. a 90-second span
/// gives 30, not 90.
/// </summary>
static public int GetSecondsRemaining(System.DateTime start, System.DateTime end)
{
    var timespan = end - start;
    return timespan.Seconds;
}

/// <summary>
/// Rounds the whole span with Math.Round's default round-to-even rule, so 2.5 s gives 2 and 3.5 s
/// gives 4. Convert.ToInt32 throws OverflowException for spans beyond the int range.
/// </summary>
static public int GetTotalSecondsRemaining(System.DateTime start, System.DateTime end)
{ 
    var secondsUntilCompletion = end.Subtract(start).TotalSeconds;
    return Convert.ToInt32(Math.Round(secondsUntilCompletion));
}

/// <summary>
/// Minutes component only; a 90-minute span gives 30.
/// </summary>
static public int GetMinutesRemaining(System.DateTime start, System.DateTime end)
{
    var timespan = (end - start);
    return timespan.Minutes;
}

/// <summary>
/// The whole span in minutes, rounded to even at midpoints; a 90-minute span gives 90.
/// </summary>
static public int GetTotalMinutesRemaining(System.DateTime start, System.DateTime end)
{
    var minutesUntilCompletion = (end - start).TotalMinutes;
    return Convert.ToInt32(Math.Round(minutesUntilCompletion));
}

/// <summary>
/// Hours component only, 0 to 23 in magnitude; a 26-hour span gives 2.
/// </summary>
static public int GetHoursRemaining(System.DateTime start, System.DateTime end)
{
    var timespan = (end - start);
    return timespan.Hours;
}

static public int GetTotalHoursRemaining(System.DateTime start, System.DateTime end)
{
    var hoursUntilCompletion = (end - start).TotalHours;
    return Convert.ToInt32(Math.Round(hoursUntilCompletion));
}

/// <summary>
/// TimeSpan.Days is the whole days of the span with the remainder dropped; 36 hours gives 1.
/// </summary>
static public int GetDaysRemaining(System.DateTime start, System.DateTime end)
{
    var timespan = (end - start);
    return timespan.Days;
}

/// <summary>
/// Rounds instead of truncating, so 36 hours (1.5 days) gives 2, and 60 hours (2.5 days) also gives
/// 2 under round-to-even.
/// </summary>
static public int GetTotalDaysRemaining(System.DateTime start, System.DateTime end)
{
    var daysUntilCompletion = (end - start).TotalDays;
    return Convert.ToInt32(Math.Round(daysUntilCompletion));
}

/// <summary>
/// Maps each enum member to a composite format string for string.Format; the single-letter
/// specifiers are standard DateTime formats and the longer ones are custom patterns. A value
/// outside the enum matches no case and yields string.Empty, so the formatted result is empty.
/// </summary>
static private string GetTimeFormat(TimeFormat format)
{
    string returnString = string.Empty;

    switch (format)
    {
        //System.DateTime Format for Double-Quoted Strings
        //source: https://msdn.microsoft.com/en-us/library/system.globalization.datetimeformatinfo.aspx
        case TimeFormat.ShortTime:
            returnString = "{0:t}";
            break;
        case TimeFormat.ShortDate:
            returnString = "{0:d}";
            break;
        case TimeFormat.LongTime:
            returnString = "{0:T}";
            break;
        case TimeFormat.LongDate:
            returnString = "{0:D}";
            break;
        case TimeFormat.LongDate_ShortTime:
            returnString = "{0:f}";
            break;
        case TimeFormat.FullDateTime:
            returnString = "{0:F}";
            break;
        case TimeFormat.ShortDate_ShortTime:
            returnString = "{0:g}";
            break;
        case TimeFormat.ShortDate_LongTime:
            returnString = "{0:G}";
            break;
        case TimeFormat.MonthDay:
            returnString = "{0:m}";
            break;
        case TimeFormat.YearMonth:
            returnString = "{0:y}";
            break;
        case TimeFormat.RFC1123:
            returnString = "{0:r}";
            break;
        case TimeFormat.SortableDateTime:
            returnString = "{0:s}";
            break;
        case TimeFormat.UniversalSortableDateTime:
            returnString = "{0:u}";
            break;
        case TimeFormat.DayOfWeek:
            returnString = "{0:dddd}";
            break;
        case TimeFormat.AbbreviatedDayOfWeek:
            returnString = "{0:ddd}";
            break;
        case TimeFormat.DayOfMonth:
            returnString = "{0:dd}";
            break;
        case TimeFormat.MonthNumber:
            returnString = "{0:MM}";
            break;
        case TimeFormat.Month:
            returnString = "{0:MMMM}";
            break;
        case TimeFormat.AbbreviatedMonth:
            returnString = "{0:MMM}";
            break;
    }
    
    return returnString;
}
}
}

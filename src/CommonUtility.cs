/*
 * Shared helpers for dates, times and room names. Time zone conversion goes from France time to
 * UTC to local time by shifting the DateTime value in whole hours. Database timestamps round-trip
 * as yyyy-MM-dd HH:mm:ss text between GetUTCNowStringDB and ConvertStringDateTimeDBToDateTime.
 * Room names use the Map_x_y form that ConvertToRoomSceneName builds and RoomNameInfoData parses.
 */
using System;

public class CommonUtility
{
    public static DateTime add7DaysIfLocalDateTimeIsPast(DateTime dateTime)
    {
        // Shifts forward by exactly one week, once, so a value eight or more days in the past is
        // still in the past on return.
        if (dateTime < DateTime.Now)
        {
            dateTime = dateTime.AddDays(7);
        }

        return dateTime;
    }

    public static DateTime convertFromFRTZToLocalTZ(DateTime dateTimeFranceTimeZone)
    {
        // Example: 12:00 France time with a local offset of +2 gives 11:00 UTC, then 13:00 local.
        return GetDateTimeLocalFromUTCConverted(GetDateTimeUTCFromFRConverted(dateTimeFranceTimeZone));
    }
    public static DateTime ParseStringISO8601ToDateTime(string dateTimeString)
    {
        return DateTime.Parse(dateTimeString, null, System.Globalization.DateTimeStyles.RoundtripKind);
    }
    public static string ConvertDateTimeToISO8601String(DateTime dateTime)
    {
        return dateTime.ToString("o");
    }
    public static string GetISO8601FormatString()
    {
        // Example: 2025-10-19T14:30:00+02
        return "yyyy-MM-ddTHH:mm:sszz";
    }
    public static DateTime GetDateTimeLocalFromUTCConverted(DateTime dateTimeUTC)
    {
        var localTZ = CommonUtility.GetLocalTimeZoneUTCDiff();
        // Only the Hours part of the offset is added, so an offset of +05:30 shifts the value by 5
        // hours.
        return dateTimeUTC.AddHours(localTZ.Hours);
    }
    public static DateTime GetDateTimeUTCFromFRConverted(DateTime dateTimeFranceTimeZone)
    {
        var frTZ = CommonUtility.GetFranceTimeZoneUTCDiff();
        return dateTimeFranceTimeZone.AddHours(-(frTZ.Hours));
    }
    public static TimeSpan GetFranceTimeZoneUTCDiff()
    {
        return new TimeSpan(1, 0, 0);
    }
    public static TimeSpan GetLocalTimeZoneUTCDiff()
    {
        // The local offset currently in effect, taken from a single clock read. Callers use only
        // the Hours part.
        return TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow);
    }
    public static DateTime SetTimeInDateTime(DateTime dateTime, int hours, int minutes = 0, int seconds = 0, int milliseconds = 0)
    {
        TimeSpan newTs = new TimeSpan(hours, minutes, seconds);

        dateTime = dateTime.Date + newTs;        
        return dateTime;
    }
    public static DateTime GetNextWeekdayIncludingToday(DateTime start, DayOfWeek day)
    {
        // Adding 7 before the modulo keeps the result in 0..6, and today's weekday gives 0, so
        // start itself is returned. Example: start Friday (5), day Monday (1): (1 - 5 + 7) % 7 =
        // 3.
        int daysToAdd = ((int)day - (int)start.DayOfWeek + 7) % 7;
        return start.AddDays(daysToAdd);
    }
    public static string GetUTCNowStringDB()
    {
        return DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
    }

    public static string ConvertToRoomSceneName(string mapSuffixName = "Map", int tileX = 0, int tileY = 0)
    {
        string sceneName = $"{mapSuffixName}_{tileX}_{tileY}";

        return sceneName;
    }

    public static string ConvertToRoomNameNicelyFormatted(string roomName = null)
    {
        if (string.IsNullOrEmpty(roomName))
        {
            return "Somewhere";
        }

        // Example: Map_3_4 becomes "Map [3, 4]", while any name that does not parse as Map_x_y is
        // returned unchanged.
        RoomNameInfoData roomInfo = new RoomNameInfoData(roomName);
        if (roomInfo.IsNamedInterior)
        {
            return roomName;
        }

        return $"{roomInfo.worldName} [{roomInfo.tileX}, {roomInfo.tileY}]";
    }
    public static DateTime ConvertStringDateTimeDBToDateTime(string dateTime, bool isUTCToLocal = false)
    {
        System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;
        // With isUTCToLocal the text is read as UTC and returned converted to local time;
        // otherwise Kind stays Unspecified. Text not in exactly this format throws
        // FormatException.
        var dateToUse = DateTime.ParseExact(dateTime, "yyyy-MM-dd HH:mm:ss", provider, isUTCToLocal ? System.Globalization.DateTimeStyles.AssumeUniversal : System.Globalization.DateTimeStyles.None);
        return dateToUse;
    }


    public static double CalculateSecondsBetweenDateTimes(DateTime dtBefore, DateTime dtAfter)
    {
        TimeSpan timeDifference = dtAfter - dtBefore;
        return timeDifference.TotalSeconds;
    }
    public static double CalculateSecondsFromNowUTCAndDateTime(DateTime dtBefore)
    {
        // DateTime subtraction ignores Kind, so dtBefore must already be in UTC for the result to
        // mean anything.
        return CalculateSecondsBetweenDateTimes(dtBefore, DateTime.UtcNow);
    }
}

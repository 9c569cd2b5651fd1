using System;

/// <summary>Date helpers the app's screens call as extension methods.</summary>
public static class AppDateTimeExtensions
{
    /// <summary>The Unix time in seconds of a date (as TimeUtil computes it).</summary>
    public static long DateTimeToTimeStampSeconds(this DateTime dateTime)
    {
        return Scripts.Hotfix.TimeUtil.DateTimeToTimeStampSeconds(dateTime);
    }
}

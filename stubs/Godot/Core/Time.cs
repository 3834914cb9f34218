// Stand-in for the Godot engine's C# API: Time (ticks since start, clock and date).
using System.Diagnostics;

namespace Godot;

public static partial class Time
{
    public enum Month : long
    {
        January = 1, February = 2, March = 3, April = 4, May = 5, June = 6, July = 7, August = 8, September = 9,
        October = 10, November = 11, December = 12,
    }

    public enum Weekday : long
    {
        Sunday = 0, Monday = 1, Tuesday = 2, Wednesday = 3, Thursday = 4, Friday = 5, Saturday = 6,
    }

    private static readonly Stopwatch _clock = Stopwatch.StartNew();

    public static ulong GetTicksMsec() => (ulong)_clock.ElapsedMilliseconds;

    public static ulong GetTicksUsec() => (ulong)(_clock.ElapsedTicks * 1_000_000 / Stopwatch.Frequency);

    public static double GetUnixTimeFromSystem() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;

    public static string GetDatetimeStringFromSystem(bool utc = false, bool useSpace = false) =>
        (utc ? DateTime.UtcNow : DateTime.Now).ToString(useSpace ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-ddTHH:mm:ss");

    public static string GetDateStringFromSystem(bool utc = false) => (utc ? DateTime.UtcNow : DateTime.Now).ToString("yyyy-MM-dd");

    public static string GetTimeStringFromSystem(bool utc = false) => (utc ? DateTime.UtcNow : DateTime.Now).ToString("HH:mm:ss");

    public static string GetDatetimeStringFromUnixTime(long unixTimeVal, bool useSpace = false) =>
        DateTimeOffset.FromUnixTimeSeconds(unixTimeVal).UtcDateTime.ToString(useSpace ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-ddTHH:mm:ss");

    public static Collections.Dictionary GetDatetimeDictFromSystem(bool utc = false) => DateDict(utc ? DateTime.UtcNow : DateTime.Now);

    public static Collections.Dictionary GetDatetimeDictFromUnixTime(long unixTimeVal) =>
        DateDict(DateTimeOffset.FromUnixTimeSeconds(unixTimeVal).UtcDateTime);

    private static Collections.Dictionary DateDict(DateTime time) => new()
    {
        ["year"] = time.Year, ["month"] = time.Month, ["day"] = time.Day, ["weekday"] = (int)time.DayOfWeek,
        ["hour"] = time.Hour, ["minute"] = time.Minute, ["second"] = time.Second, ["dst"] = time.IsDaylightSavingTime(),
    };
}

// Stand-in for the Java.Lang, Java.Util and Java.IO bindings of Mono.Android (not served here): the few
// Java classes 001 touches, done over .NET (TimeZone over TimeZoneInfo, Calendar over DateTime, Locale over the phone's setting).
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Runtime;

namespace Java.Lang
{
    // Base of every Android object; Dispose(bool) is the hook subclasses override.
    public class Object : IDisposable
    {
        public Object()
        {
        }

        /// <summary>
        /// This stub only stores the handle and ignores the transfer argument, where Mono.Android
        /// takes or shares ownership of the JNI reference according to it.
        /// </summary>
        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// No JNI reference is released on dispose in this stub, and Handle keeps its value;
        /// Mono.Android's Dispose releases the reference and clears the handle.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public interface ICharSequence : IEnumerable<char>
    {
        int Length();
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string value;

        public String(string value)
        {
            this.value = value ?? "";
        }

        public int Length() => value.Length;

        public IEnumerator<char> GetEnumerator() => value.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => value.GetEnumerator();

        public override string ToString() => value;
    }
}

namespace Java.Util
{
    // The phone's language and region; Default is what the phone is set to (Phone.PhoneState.Locale, a language tag).
    public sealed class Locale : Java.Lang.Object
    {
        readonly string language;
        readonly string country;

        Locale(string language, string country)
        {
            this.language = language;
            this.country = country;
        }

        public static Locale Default
        {
            get
            {
                var parts = (Phone.PhoneState.Locale ?? "en-US").Split('-', '_');
                return new Locale(parts[0].ToLowerInvariant(), parts.Length > 1 ? parts[parts.Length - 1].ToUpperInvariant() : "");
            }
        }

        // As Java writes it: "en_US", or "en" without a region.
        public override string ToString() => country.Length == 0 ? language : language + "_" + country;
    }

    public sealed class TimeZone : Java.Lang.Object
    {
        readonly TimeZoneInfo info;

        TimeZone(TimeZoneInfo info, string id)
        {
            this.info = info;
            ID = id;
        }

        internal TimeZoneInfo Info => info;

        public string ID { get; }

        // Java answers GMT for an id it does not know.
        public static TimeZone GetTimeZone(string id)
        {
            if (string.Equals(id, "UTC", StringComparison.OrdinalIgnoreCase) || string.Equals(id, "GMT", StringComparison.OrdinalIgnoreCase))
                return new TimeZone(TimeZoneInfo.Utc, id);
            try
            {
                return new TimeZone(TimeZoneInfo.FindSystemTimeZoneById(id), id);
            }
            catch (Exception)
            {
                return new TimeZone(TimeZoneInfo.Utc, "GMT");
            }
        }

        public static TimeZone Default => new TimeZone(TimeZoneInfo.Local, TimeZoneInfo.Local.Id);

        public int RawOffset => (int)info.BaseUtcOffset.TotalMilliseconds;

        public int DSTSavings
        {
            get
            {
                if (!info.SupportsDaylightSavingTime)
                    return 0;
                foreach (var rule in info.GetAdjustmentRules())
                {
                    if (rule.DaylightDelta != TimeSpan.Zero)
                        return (int)rule.DaylightDelta.TotalMilliseconds;
                }
                return 3600000;
            }
        }

        public bool InDaylightTime(Date date) =>
            info.IsDaylightSavingTime(DateTimeOffset.FromUnixTimeMilliseconds(date.Time));
    }

    public sealed class Date : Java.Lang.Object
    {
        public Date(long milliseconds)
        {
            Time = milliseconds;
        }

        // Milliseconds since 1970-01-01 UTC.
        public long Time { get; set; }
    }

    public enum CalendarField
    {
        Year = 1,
        Month = 2,
        DayOfMonth = 5,
        HourOfDay = 11,
        Minute = 12,
        Second = 13,
        Millisecond = 14,
    }

    // A Gregorian calendar in one time zone. Fields are kept as set and resolved leniently when the time is read,
    // as Java does (day 31 of a 30-day month rolls into the next month).
    public sealed class Calendar : Java.Lang.Object
    {
        readonly TimeZone zone;
        readonly Dictionary<CalendarField, int> fields = new Dictionary<CalendarField, int>();

        Calendar(TimeZone zone)
        {
            this.zone = zone;
            var now = TimeZoneInfo.ConvertTime(DateTimeOffset.UtcNow, zone.Info).DateTime;
            fields[CalendarField.Year] = now.Year;
            fields[CalendarField.Month] = now.Month - 1;
            fields[CalendarField.DayOfMonth] = now.Day;
            fields[CalendarField.HourOfDay] = now.Hour;
            fields[CalendarField.Minute] = now.Minute;
            fields[CalendarField.Second] = now.Second;
            fields[CalendarField.Millisecond] = now.Millisecond;
        }

        public static Calendar GetInstance(TimeZone zone) => new Calendar(zone ?? TimeZone.Default);

        public void Set(CalendarField field, int value) => fields[field] = value;

        /// <summary>
        /// This stub gives back the value as it was set, with no resolving: after Set(DayOfMonth,
        /// 31) in a 30-day month, Get(DayOfMonth) answers 31, where Java would first roll the date
        /// over and answer 1.
        /// </summary>
        public int Get(CalendarField field) => fields[field];

        public long TimeInMillis
        {
            get
            {
                var local = new DateTime(1, 1, 1, 0, 0, 0, DateTimeKind.Unspecified)
                    .AddYears(fields[CalendarField.Year] - 1)
                    .AddMonths(fields[CalendarField.Month])
                    .AddDays(fields[CalendarField.DayOfMonth] - 1)
                    .AddHours(fields[CalendarField.HourOfDay])
                    .AddMinutes(fields[CalendarField.Minute])
                    .AddSeconds(fields[CalendarField.Second])
                    .AddMilliseconds(fields[CalendarField.Millisecond]);
                var offset = zone.Info.IsInvalidTime(local) ? zone.Info.BaseUtcOffset : zone.Info.GetUtcOffset(local);
                return new DateTimeOffset(local, offset).ToUnixTimeMilliseconds();
            }
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>
        /// System.IO.Path.GetFullPath resolves "." and ".." segments, but Java's getAbsolutePath
        /// keeps them, so "a/../b" reads differently here.
        /// </summary>
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public string Name => System.IO.Path.GetFileName(Path);

        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
    }
}

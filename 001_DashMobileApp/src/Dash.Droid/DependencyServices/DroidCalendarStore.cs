/*
 * Android calendar store that lists the device's calendars, writes trip segments into a chosen
 * calendar as events through the calendar content provider, and exports segments as a calendar
 * file attached to an e-mail. CreateCalendarEventsAsync looks up the calendar's time zone, then
 * confirms through GetCalendarsAsync (which also asks for read permission) that the calendar id
 * exists. It then inserts one event per non-null segment, shows a toast and pops the current page.
 * Segments that start and end at midnight become all-day events built in UTC. Other segments are
 * built from their UTC fields in the calendar's zone and then shifted by ConvertTimeZone.
 */
using Dash.Forms;
using Dash.Forms.Helpers;
using Dash.Data.Models;
using Dash.Data.Models.Interfaces;
using Dash.Forms.DependencyServices;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Java.Lang;
using Xamarin.Forms;
using Plugin.CurrentActivity;
using Toast = Android.Widget.Toast;
using ToastLength = Android.Widget.ToastLength;
using CalendarContract = Android.Provider.CalendarContract;
using Localization = Dash.Common.Localization;

namespace Dash.Droid.DependencyServices
{
    public class CalendarEventsAndroid : Object, ICalendarStore
    {
        public async Task<bool> CreateCalendarEventsAsync(
            INavigation navigation, Calendar calendar, IEnumerable<ISegment> segments)
        {
            // The provider stores calendar ids as integers. A null calendar or a non-numeric id
            // such as "abc" returns false before any permission prompt.
            if (calendar == null || !int.TryParse(calendar.Id, out var intCalendarId))
            {
                return false;
            }

            var context = CrossCurrentActivity.Current.Activity;

            if (context?.ContentResolver == null)
            {
                return false;
            }

            var calTzId = GetTimeZoneIdForCalendar(calendar.Id);
            // A null or empty id from GetTimeZoneIdForCalendar falls back to the device's default
            // zone.
            var jCalTz = !string.IsNullOrEmpty(calTzId) ? 
                Java.Util.TimeZone.GetTimeZone(calTzId) :
                Java.Util.TimeZone.Default;
            var jUtcTz = Java.Util.TimeZone.GetTimeZone("UTC");

            var calendarList = await GetCalendarsAsync(navigation);
            // Ids are compared ordinally. A calendar missing from the list, including when
            // permission was refused and the list is empty, takes the NoCalendars branch.
            var calendarMatch = calendarList.Any(c => string.Equals(c.Id, calendar.Id));
            if (calendarMatch)
            {
                var uri = CalendarContract.Events.ContentUri;
                if (uri == null)
                {
                    return false;
                }
                
                foreach (var segment in segments)
                {
                    if (segment == null)
                    {
                        continue;
                    }

                    var values = new Android.Content.ContentValues();
                    var s0 = segment.StartDate;
                    var e0 = segment.EndDate;
                    var s1 = segment.StartDateUtc;
                    var e1 = segment.EndDateUtc;
                    long value0;
                    Java.Util.Date jDateStart;
                    Java.Util.Date jDateEnd;

                    // A segment whose StartDate and EndDate both fall at 00:00, for example 5 June
                    // 00:00 to 7 June 00:00, is stored as an all-day event.
                    if (e0.Hour == 0 && e0.Minute == 0 && s0.Hour == 0 && s0.Minute == 0)
                    {
                        values.Put("allDay", true);

                        // Java months are zero-based, hence Month - 1: June (6) becomes 5. All-day
                        // times are pinned to UTC midnight so the day does not move with the
                        // calendar's zone.
                        value0 = GetDateTimeInMilliseconds(jUtcTz, s0.Year, s0.Month - 1, s0.Day, s0.Hour, s0.Minute);
                        var value1 = GetDateTimeInMilliseconds(jUtcTz, e0.Year, e0.Month - 1, e0.Day, e0.Hour, e0.Minute);
                        jDateStart = new Java.Util.Date(value0);
                        jDateEnd = new Java.Util.Date(value1); 
                    }
                    else
                    {
                        // The UTC fields are first read as calendar-zone time and then shifted.
                        // For 14:00 UTC with a UTC+2 calendar, reading gives 12:00 UTC, and
                        // ConvertTimeZone adds 2h, back to the intended 14:00 UTC instant.
                        value0 = GetDateTimeInMilliseconds(jCalTz, s1.Year, s1.Month - 1, s1.Day, s1.Hour, s1.Minute);
                        var value1 = GetDateTimeInMilliseconds(jCalTz, e1.Year, e1.Month - 1, e1.Day, e1.Hour, e1.Minute);
                        var jDateStartUtc = new Java.Util.Date(value0);
                        var jDateEndUtc = new Java.Util.Date(value1);
                        jDateStart = ConvertTimeZone(jDateStartUtc, jUtcTz, jCalTz);
                        jDateEnd = ConvertTimeZone(jDateEndUtc, jUtcTz, jCalTz);
                        // These intermediate Java dates are disposed explicitly to release their
                        // Java peers straight away.
                        jDateStartUtc.Dispose();
                        jDateEndUtc.Dispose();
                    }

                    var itinerary = ShareHelper.BuildItineraryText(segment, sharing: false);

                    values.Put("calendar_id", intCalendarId);
                    values.Put("title", segment.Title);
                    values.Put("description", itinerary);
                    values.Put("hasAlarm", true);
                    values.Put("dtstart", jDateStart.Time);
                    values.Put("dtend", jDateEnd.Time);
                    // dtstart and dtend hold absolute UTC milliseconds in both branches, so the
                    // event time zone is UTC for every event.
                    values.Put("eventTimezone", "UTC");
                    
                    // Hotel segments use their full address; every other segment uses the
                    // description of its start point.
                    var location = segment.SegmentType == "hotel" ? segment.CompleteAddress : segment.Start.Description;
                    if (!string.IsNullOrEmpty(location))
                    {
                        values.Put("eventLocation", location);
                    }

                    context.ContentResolver.Insert(uri, values);

                    jDateStart.Dispose();
                    jDateEnd.Dispose();
                }

                // The toast and the page pop run once, after all segments have been inserted.
                Toast.MakeText(CrossCurrentActivity.Current.Activity, Localization.Resources.LocalizedStrings.CalendarEventsAdded, ToastLength.Long)?.Show();

                await navigation.PopAsync();
                return true;
            }
            else
            {
                Toast.MakeText(CrossCurrentActivity.Current.Activity, Localization.Resources.LocalizedStrings.NoCalendars, ToastLength.Long)?.Show();

                await navigation.PopAsync();
                return false;
            }
        }

        private static Java.Util.Date ConvertTimeZone(Java.Util.Date date, Java.Util.TimeZone fromTz, Java.Util.TimeZone toTz)
        {
            // Each zone counts DST only if it is in daylight time at the given instant. From UTC
            // to a zone with +1h raw offset in summer time, the shift is (1h + 1h) - 0 = +2h,
            // added to the milliseconds.
            long fromTzDst = fromTz.InDaylightTime(date) ? fromTz.DSTSavings : 0;
            long toTzDst = toTz.InDaylightTime(date) ? toTz.DSTSavings : 0;
            long fromTzOffset = fromTz.RawOffset + fromTzDst;
            long toTzOffset = toTz.RawOffset + toTzDst;

            return new Java.Util.Date(date.Time + (toTzOffset - fromTzOffset));
        }

        public async Task<IEnumerable<Calendar>> GetCalendarsAsync(INavigation navigation)
        {
            var calendarList = new List<Calendar>();
            
            var context = CrossCurrentActivity.Current.Activity;
            if (context?.ContentResolver == null)
            {
                return calendarList;
            }

            // Checks first so that an already granted permission triggers no prompt; a request is
            // made only when the status is not Granted.
            var status = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.CalendarRead>();

            if (status != Xamarin.Essentials.PermissionStatus.Granted)
            {
                status = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.CalendarRead>();
            }

            if (status == Xamarin.Essentials.PermissionStatus.Granted)
            {
                var uri = CalendarContract.Calendars.ContentUri;

                // Order matters: columns are read by position below, index 0 for the id and index
                // 1 for the owner account.
                string[] projection = {
                    CalendarContract.Calendars.InterfaceConsts.Id,
                    CalendarContract.Calendars.InterfaceConsts.OwnerAccount
                };

                var cursor = context.ContentResolver.Query(uri, projection, null, null, null);

                // A null or empty cursor leaves the list empty. MoveToFirst before the do-while
                // makes the first row the first one read.
                if (cursor != null && cursor.Count > 0)
                {
                    cursor.MoveToFirst();

                    do
                    {
                        // The integer _ID becomes the Calendar's string id, which
                        // CreateCalendarEventsAsync later parses back with int.TryParse.
                        calendarList.Add(new Calendar
                        (
                            cursor.GetInt(0).ToString(),
                            cursor.GetString(1)
                        ));

                    }
                    while (cursor.MoveToNext());
                }
            }
            else
            {
                // On denial, the alert is raised on the page PopAsync returns, which is the page
                // just removed, and it is not awaited.
                var popPage = await navigation.PopAsync();
                popPage?.DisplayAlert(
                    Localization.Resources.LocalizedStrings.CalendarPermissionDeniedTitle, 
                    Localization.Resources.LocalizedStrings.CalendarPermissionDeniedMessage, 
                    Localization.Resources.LocalizedStrings.OK);
            }
            return calendarList;
        }

        private static string GetTimeZoneIdForCalendar(string calendarId)
        {
            // Stays null when no event row matches, so callers must treat null and "" alike, as
            // CreateCalendarEventsAsync does with IsNullOrEmpty.
            string calTzId = null;

            var uri = CalendarContract.Events.ContentUri;
            var resolver = CrossCurrentActivity.Current.Activity?.ContentResolver;
            if (resolver == null)
            {
                return "";
            }

            // The zone is read from the events table, which exposes its calendar's columns. A
            // calendar with no events therefore yields no row and no zone.
            string[] projection = { "calendar_id", CalendarContract.Calendars.InterfaceConsts.CalendarTimeZone };

            // The id is bound to the ? placeholder as a selection argument instead of being
            // concatenated into the query.
            string[] args = { calendarId };

            var cursor = resolver.Query(uri, projection, "calendar_id = ?", args, null);

            if (cursor != null && cursor.Count > 0)
            {
                cursor.MoveToFirst();

                try
                {
                    // Only the first matching event is read. A read error is reported in the
                    // background and leaves the result null.
                    calTzId = cursor.GetString(1);
                }
                catch (System.Exception ex)
                {
                    Util.ExceptionHandler.Instance.SendInBackground(ex);
                }
            }

            return calTzId;
        }


        // Writes the segments to a calendar file and offers it as an e-mail attachment
        public async Task<bool> ShareCalendarEventAsync(IEnumerable<ISegment> segmentList)
        {
            // Only a thrown exception sets this to false; an unsuccessful write or a device
            // without e-mail still returns true.
            var success = true;
            try
            {
                // Creates a string to be written to a vcs file
                string fileContents = ShareHelper.CreateCalendarStringFile(segmentList);
                FileOperation result = FileStorageManager.Instance.WriteFile(App.AppSettings.FileStorage.CalendarFileName, fileContents, true);

                if (result.Success)
                {
                    var emailComposer = new DroidEmailComposer();
                    if (DroidEmailComposer.CanSendEmail())
                    {
                        // The attachment is typed text/v-calendar so that mail apps treat it as a
                        // calendar file.
                        var attachment = new Email.Attachment(result.FileName, result.FilePath, "text/v-calendar");
                        var emailMessage = new Email
                        {
                            Attachments = new []
                            {
                                attachment
                            }
                        };
                        emailComposer.ComposeEmail(emailMessage);
                    }
                    else
                    {
                        var title = string.Format(Localization.Resources.LocalizedStrings.UnavailableFormat, Localization.Resources.LocalizedStrings.Email);

                        await AlertAdapter.DisplayAlertAsync(
                            Localization.Resources.LocalizedStrings.ServiceUnavailable, 
                            Localization.Resources.LocalizedStrings.OK, 
                            title);
                    }
                }
            }
            catch (System.Exception ex)
            {
                success = false;
                Util.ExceptionHandler.Instance.SendInBackground(ex);

                await AlertAdapter.DisplayAlertAsync(
                    Localization.Resources.LocalizedStrings.Error, 
                    Localization.Resources.LocalizedStrings.Dismiss, 
                    Localization.Resources.LocalizedStrings.AnUnknownErrorOccurred);
            }

            return success;
        }

        /// <summary>
        /// Builds an instant in the given zone from its fields, using Java's zero-based month.
        /// Seconds default to 0 and milliseconds are cleared, so the result falls on a whole
        /// minute. Calendar resolves the fields together when TimeInMillis is read, so the order of
        /// the Set calls does not matter. For example, (UTC, year, 5, 7, 0, 0) gives midnight UTC
        /// on 7 June of that year.
        /// </summary>
        private static long GetDateTimeInMilliseconds(Java.Util.TimeZone tz, int yr, int month, int day, int hr, int min, int sec = 0)
        {
            var cal = Java.Util.Calendar.GetInstance(tz);
            cal.Set(Java.Util.CalendarField.DayOfMonth, day);
            cal.Set(Java.Util.CalendarField.HourOfDay, hr);
            cal.Set(Java.Util.CalendarField.Minute, min);
            cal.Set(Java.Util.CalendarField.Month, month);
            cal.Set(Java.Util.CalendarField.Year, yr);
            cal.Set(Java.Util.CalendarField.Second, sec);
            cal.Set(Java.Util.CalendarField.Millisecond, 0);
            return cal.TimeInMillis;
        }
    }
}

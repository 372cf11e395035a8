using System;
using System.Linq;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Forms.Helpers;
using Xunit;

namespace Dash.Tests.Forms
{
    [Collection("DataStore")]
    public class ContactTravelAdvisorServiceTests
    {
        [Fact]
        public void PhoneNumbersAreShownInternationallyAndDialledWithoutPunctuation()
        {
            var service = ContactTravelAdvisorService.Instance;

            Assert.Equal("+1 312-555-1234", service.FormatPhoneNumber("(312) 555-1234"));
            Assert.Equal("+44 20 7946 0000", service.FormatPhoneNumber("020 7946 0000", "GB"));
            Assert.Equal("call us", service.FormatPhoneNumber("call us"));
            Assert.Equal("tel:3125551234", service.TryCreateTelephonyUri("(312) 555-1234")?.ToString());
            Assert.Null(service.TryCreateTelephonyUri("12"));
        }

        [Fact]
        public void ActiveNumbersAreThoseInTheirHoursInTheirTimeZoneAndAfterHoursReplacesPrimary()
        {
            var tokyo = TimeZoneInfo.FindSystemTimeZoneById("Asia/Tokyo");
            var tokyoNow = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, tokyo);
            var from = TimeSpan.FromTicks(Math.Max(0, (tokyoNow.TimeOfDay - TimeSpan.FromHours(1)).Ticks));
            var to = TimeSpan.FromTicks(Math.Min(TimeSpan.FromMinutes(1439).Ticks, (tokyoNow.TimeOfDay + TimeSpan.FromHours(1)).Ticks));
            PhoneNumber AfterHours() => new PhoneNumber
            {
                Title = "After Hours", Number = "+81 3-1234-5678", Timezone = "Asia/Tokyo",
                StartTime = from.ToString(@"hh\:mm"), EndTime = to.ToString(@"hh\:mm"),
            };

            var previousUser = DataCache.Instance.User;
            DataCache.Instance.User = new User
            {
                PhoneNumbers = new[]
                {
                    new PhoneNumber { Title = "Primary", Number = "+1 312-555-1234" },
                    AfterHours(),
                    AfterHours(),
                    new PhoneNumber { Title = "Emergency", Number = "+81 3-9999-0000", Timezone = "Asia/Tokyo", DayOfWeek = tokyoNow.AddDays(1).DayOfWeek.ToString() },
                },
            };
            try
            {
                var active = ContactTravelAdvisorService.GetActiveTravelAdvisorNumbers().Select(number => number.Title);

                Assert.Equal(new[] { "After Hours" }, active);
            }
            finally
            {
                DataCache.Instance.User = previousUser;
            }
        }
    }
}

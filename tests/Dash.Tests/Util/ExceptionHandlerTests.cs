/*
 * Checks that ExceptionHandler hands exceptions to its reporter only when it is created with a
 * key. A recorded send carries the device distribution among its tags, the user's details, the
 * name of the calling method and the screen info. A recording reporter and fixed user and device
 * stubs make each of these visible to the assertions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dash.Util;
using Dash.Util.Interfaces;
using Xunit;

namespace Dash.Tests.Util
{
    // ExceptionHandler.Instance is process-wide: this runs alone, and leaves an unconfigured (key-less) handler behind.
    [CollectionDefinition(nameof(ExceptionHandlerTests), DisableParallelization = true)]
    public class ExceptionHandlerCollection { }

    [Collection(nameof(ExceptionHandlerTests))]
    public class ExceptionHandlerTests
    {
        /// <summary>
        /// Send and SendInBackground both add to the same list, so the test does not tell them
        /// apart.
        /// </summary>
        private sealed class Reporter : IExceptionReporter
        {
            public readonly List<(Exception, IList<string>)> Sent = new List<(Exception, IList<string>)>();
            public string User;
            /// <summary>
            /// The fields are joined with spaces in a fixed order, so one string comparison checks
            /// all of them.
            /// </summary>
            public void SetUserInfo(string email, string firstName, string lastName, string deviceId) => User = $"{email} {firstName} {lastName} {deviceId}";
            public void Send(Exception ex, IList<string> tags) => Sent.Add((ex, tags));
            public void SendInBackground(Exception ex, IList<string> tags) => Sent.Add((ex, tags));
        }

        private sealed class User : IUserInfo
        {
            public string FirstName => "Jane";
            public string LastName => "Doe";
            public string Email => "jane@example.com";
        }

        private sealed class Device : IDevice
        {
            public string DeviceId => "device-1";
            public string Distribution => "Beta";
            public string OsVersion => "14";
            public string AppVersionName => "1.0";
            public string AppVersionNumber => "1";
            public string AppId => "com.briratro.dash";
            public bool IsSimulator => false;
            public string StorageDirectoryBasePath => "";
            public string Idiom => "Phone";
            public void HideKeyboard() { }
            public void SetNotificationCount(int count) { }
            public bool IsActivityFinishing() => false;
            public void KillProcess() { }
            public Task RefreshWatchDataAsync() => Task.CompletedTask;
            public void FinishActivity() { }
            public void ShowToast(string message) { }
        }

        [Fact]
        public void ExceptionsAreReportedOnlyWithAKeyAndCarryTheUserAndWhereTheyHappened()
        {
            var reporter = new Reporter();
            var screen = new ScreenInfo("2x", 800, 400, "Phone");
            var error = new InvalidOperationException("boom");

            // A non-null key turns reporting on. The user comes from a factory delegate, not a
            // fixed object.
            ExceptionHandler.CreateInstance("raygun-key", reporter, screen, new Device(), () => new User());
            ExceptionHandler.Instance.SendInBackground(error);

            // Exactly one send is recorded, and it carries the same exception object.
            var (sent, tags) = Assert.Single(reporter.Sent);
            Assert.Same(error, sent);
            Assert.Contains("Beta", tags);
            Assert.Equal("jane@example.com Jane Doe device-1", reporter.User);
            // The handler writes into the exception's own Data: the calling member is this test
            // method, and the screen is the same instance that was passed in.
            Assert.Equal(nameof(ExceptionsAreReportedOnlyWithAKeyAndCarryTheUserAndWhereTheyHappened), error.Data["caller member name"]);
            Assert.Same(screen, error.Data["screen"]);

            var quiet = new Reporter();
            // With a null key, neither Send nor SendInBackground reaches the reporter.
            ExceptionHandler.CreateInstance(null, quiet, screen, new Device(), () => new User());
            ExceptionHandler.Instance.Send(new Exception());
            ExceptionHandler.Instance.SendInBackground(new Exception());

            Assert.Empty(quiet.Sent);
        }
    }
}

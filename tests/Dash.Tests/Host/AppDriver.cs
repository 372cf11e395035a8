using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AndroidHost;
using Dash.Common.Localization.Resources;
using DashServer;
using Xunit;

namespace Dash.Tests.Host
{
    // Dash on the phone stand-in (stubs/AndroidHost), started as the console starts it, for tests that act as a user:
    // read the screen, tap, type, toggle, pick, answer dialogs. Each start is a new app process (the app's statics
    // start empty) on its own data folder; Restart starts it again on the same folder, as reopening the app does.
    // The app, the data tests and the server share process-wide state (XDG_CONFIG_HOME): use [Collection(DataStore.Name)].
    public sealed class AppDriver : IDisposable
    {
        private readonly string _assets;
        private readonly List<string> _folders = new List<string>();
        private readonly StringWriter _requests;

        private AppDriver(RunningServer server, StringWriter requests)
        {
            Server = server;
            _requests = requests;
            _assets = NewFolder("dash-assets-");
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Assets")))
            {
                var text = File.ReadAllText(file).Replace("http://127.0.0.1:5080/", server.BaseUrl.TrimEnd('/') + "/");
                File.WriteAllText(Path.Combine(_assets, Path.GetFileName(file)), text);
            }
        }

        public AndroidPhone Phone { get; private set; }

        // The stand-in backend started with the driver.
        public RunningServer Server { get; }

        // Starts the stand-in backend on a free port with its sample data (stubs/DashServer/data.json) and Dash against
        // it on a fresh data folder (its appSettings.json pointed at the backend); the backend stops with the driver.
        // signIn signs in as Alex Morgan of the sample data; args are further host arguments (--link PATH?QUERY,
        // --push "TITLE|BODY", --locale, --location).
        public static AppDriver StartWithBackend(bool signIn, params string[] args)
        {
            var requests = new StringWriter();
            // Port 0 lets the server choose a free port, so drivers never clash on one. The writer
            // records each request line for Requests to count.
            var driver = new AppDriver(DashServer.Server.Start("http://127.0.0.1:0", Dash.Tests.Server.SampleBackend.DataFile, requests), requests);
            driver.Launch(driver.NewFolder("dash-phone-"), args);
            if (signIn)
            {
                driver.SignIn();
            }

            return driver;
        }

        // How many times the backend was asked for the path with GET (the client writes /api//…).
        public int Requests(string path)
        {
            lock (_requests)
            {
                // A match needs the exact path followed by a space or a query, so "/api/trips"
                // does not also count "/api/trips/1".
                return Regex.Matches(_requests.ToString(), "^GET " + Regex.Escape(path) + "[ ?]", RegexOptions.Multiline).Count;
            }
        }

        // Ends the app's process and starts it again on the same data folder.
        public void Restart(params string[] args)
        {
            // The old process is closed first so only one app process uses the data folder at a
            // time.
            Phone.Close();
            Launch(Phone.DataDirectory, args);
        }

        public string Screen() => Phone.Screen();

        public IReadOnlyList<string> Crashes => Phone.Crashes;

        // What the app handed to the phone so far ("[url] …", "[notification] …").
        public IReadOnlyList<string> Shown => Phone.Shown;

        public void Tap(string text) => Phone.Tap(text);

        public void Type(string field, string text) => Phone.Type(field, text);

        public void Toggle(string text) => Phone.Toggle(text);

        public void Pick(string item) => Phone.Pick(item);

        public void Answer(string button) => Phone.Answer(button);

        public void Back() => Phone.Back();

        // Waits until the screen shows the text, and fails the test with the screen when it doesn't.
        public string WaitFor(string text, int milliseconds = 30000)
        {
            Assert.True(Phone.WaitFor(text, milliseconds), $"\"{text}\" never showed. The screen:\n{Phone.Screen()}");
            return Phone.Screen();
        }

        // Signs in on the login page (a sample user of stubs/DashServer/data.json), closes the tour shown on a first
        // sign-in and waits for the main page with its tab bar.
        public void SignIn(string user = "alex.morgan@example.com", string password = "Travel-2024")
        {
            Type(LocalizedStrings.Username, user);
            Type(LocalizedStrings.Password, password);
            Tap(LocalizedStrings.Login);
            // The tour only follows a first sign-in, so a 20-second wait without it is not a
            // failure, unlike WaitFor.
            if (Phone.WaitFor("== TourPage ==", 20000))
            {
                Tap(LocalizedStrings.Skip);
            }

            WaitFor("tab bar:");
        }

        public void Dispose()
        {
            // Phone is null when the first launch threw, leaving only the server and the folders
            // to clean up.
            Phone?.Close();
            Server.Dispose();
            // The phone and the server are stopped before the folders are deleted, so fewer files
            // are still held open.
            foreach (var folder in _folders)
            {
                try
                {
                    Directory.Delete(folder, true);
                }
                catch (IOException)
                {
                    // the app's process may still hold a file; the temp folder goes with the machine's cleanup
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        private void Launch(string data, string[] args)
        {
            // The data and assets arguments always come first. Null args count as none.
            Phone = AndroidPhone.Start(new[] { "--data", data, "--assets", _assets }.Concat(args ?? Array.Empty<string>()).ToArray());
        }

        private string NewFolder(string prefix)
        {
            // The GUID keeps repeated or parallel drivers off each other's folders. Every folder
            // is listed so that Dispose deletes it.
            var folder = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            _folders.Add(folder);
            return folder;
        }
    }
}

using Dash.Common.Localization.Resources;
using Dash.Tests.Data;
using Xunit;

namespace Dash.Tests.Host
{
    [Collection(DataStore.Name)]
    public class StartTests
    {
        [Fact]
        public void OnFirstRunTheAppShowsTheLoginPage()
        {
            using (var app = AppDriver.Start())
            {
                var screen = app.Screen();

                Assert.StartsWith("== LoginPage ==", screen);
                Assert.Contains($"entry \"{LocalizedStrings.Username}\": ___", screen);
                Assert.Contains($"entry \"{LocalizedStrings.Password}\": ___", screen);
                Assert.Contains($"[{LocalizedStrings.Login}]", screen);
                Assert.Empty(app.Crashes);
            }
        }
    }
}

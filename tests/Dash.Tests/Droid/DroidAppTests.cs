using System;
using System.Linq;
using System.Reflection;
using Android.Graphics;
using Android.Views;
using Dash.Droid.DependencyServices;
using Dash.Util.Configuration;
using Newtonsoft.Json;
using Xunit;
using Resource = Dash.Droid.Resource;

namespace Dash.Tests.Droid
{
    public class DroidAppTests
    {
        // Rule: the shipped settings send the app only to our own server on 127.0.0.1, and carry no keys.
        [Fact]
        public void ShippedSettingsPointAtTheLocalServerAndCarryNoKeys()
        {
            var storage = new DroidFileStorage();
            var app = JsonConvert.DeserializeObject<AppSettings>(storage.ReadAsString("appSettings.json"));
            var platform = JsonConvert.DeserializeObject<PlatformSettings>(storage.ReadAsString("platformSettings.json"));

            foreach (var url in new[] { app.Urls.ServerBaseUrl, app.Urls.PrivacyPolicy, app.Urls.ChatServer, app.Urls.GoogleMaps })
                Assert.Equal("127.0.0.1", new Uri(url).Host);
            Assert.EndsWith("/", app.Urls.ServerBaseUrl);
            Assert.Equal("", platform.ApiKeys.Raygun);
            Assert.Equal("", platform.ApiKeys.Google);
        }

        // The layouts, views and drawables the code names by id are all shipped in Resources/.
        [Fact]
        public void EveryResourceTheCodeNamesIsShipped()
        {
            var context = Android.App.Application.Context;
            int[] Ids(Type kind) => kind.GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => (int)f.GetValue(null)).ToArray();

            var layouts = Ids(typeof(Resource.Layout)).Select(id => LayoutInflater.From(context).Inflate(id, null)).ToList();

            Assert.All(Ids(typeof(Resource.Id)), id => Assert.Contains(layouts, layout => layout.FindViewById(id) != null));
            Assert.All(Ids(typeof(Resource.Drawable)), id => Assert.NotNull(BitmapFactory.DecodeResource(context.Resources, id)));
        }
    }
}

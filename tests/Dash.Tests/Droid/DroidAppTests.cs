/*
 * Reads the generated Resource id classes by reflection and checks that every layout inflates,
 * every view id is found in at least one inflated layout, and every drawable decodes to a bitmap.
 */
using System;
using System.Linq;
using System.Reflection;
using Android.Graphics;
using Android.Views;
using Xunit;
using Resource = Dash.Droid.Resource;

namespace Dash.Tests.Droid
{
    public class DroidAppTests
    {
        // The layouts, views and drawables the code names by id are all shipped in Resources/.
        [Fact]
        public void EveryResourceTheCodeNamesIsShipped()
        {
            var context = Android.App.Application.Context;
            // Collects the values of the public static fields of one generated resource class,
            // where each field holds one resource id.
            int[] Ids(Type kind) => kind.GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => (int)f.GetValue(null)).ToArray();

            var layouts = Ids(typeof(Resource.Layout)).Select(id => LayoutInflater.From(context).Inflate(id, null)).ToList();

            Assert.All(Ids(typeof(Resource.Id)), id => Assert.Contains(layouts, layout => layout.FindViewById(id) != null));
            Assert.All(Ids(typeof(Resource.Drawable)), id => Assert.NotNull(BitmapFactory.DecodeResource(context.Resources, id)));
        }
    }
}

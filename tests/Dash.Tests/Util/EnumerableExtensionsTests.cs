/*
 * Tests EnumerableExtensions.Count on a non-generic sequence and AddOrReplace on a list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dash.Util;
using Xunit;

namespace Dash.Tests.Util
{
    public class EnumerableExtensionsTests
    {
        /// <summary>
        /// A non-generic iterator has no count to read, so Count has to walk it.
        /// </summary>
        private static IEnumerable Lazy()
        {
            yield return "a";
            yield return "b";
            yield return "c";
        }

        [Fact]
        public void CountWorksOnAnyEnumerable()
        {
            Assert.Equal(3, EnumerableExtensions.Count(Lazy()));
            Assert.Throws<ArgumentNullException>(() => EnumerableExtensions.Count(null));
        }

        [Fact]
        public void AddOrReplaceKeepsThePositionOrAppends()
        {
            var list = new List<string> { "a", "b", "c" };

            // b is at index 1, so B replaces it in place.
            list.AddOrReplace("b", "B");
            // x is absent, so d is appended at the end.
            list.AddOrReplace("x", "d");

            Assert.Equal(new[] { "a", "B", "c", "d" }, list);
        }
    }
}

/*
 * Checks that Observable.SetProperty raises PropertyChanged only when the value really changes.
 */
using System.Collections.Generic;
using Dash.Util;
using Xunit;

namespace Dash.Tests.Util
{
    public class ObservableTests
    {
        private sealed class Gate : Observable
        {
            private string _number;
            public string Number { get => _number; set => SetProperty(ref _number, value); }
        }

        [Fact]
        public void AChangeIsAnnouncedOnceAndAnEqualValueNotAtAll()
        {
            // The first value is set before anyone subscribes, so it is not recorded.
            var gate = new Gate { Number = "B12" };
            var changed = new List<string>();
            gate.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

            // An equal value raises no event; the change that follows raises exactly one, carrying
            // the property's name.
            gate.Number = "B12";
            gate.Number = "C3";

            Assert.Equal(new[] { nameof(Gate.Number) }, changed);
            Assert.Equal("C3", gate.Number);
        }
    }
}

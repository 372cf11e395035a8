/*
 * Builds ISegment test doubles with DispatchProxy: With records property values by name, and every
 * interface call returns the recorded value or the return type's default.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Dash.Data.Models.Interfaces;

namespace Dash.Tests.Forms
{
    // A segment that answers the properties it is given and default for all others.
    public class FakeSegment : DispatchProxy
    {
        private Dictionary<string, object> _values;

        public static ISegment With(params (string Name, object Value)[] values)
        {
            // Create returns an object that is both an ISegment and a FakeSegment, so the cast
            // below reaches the private dictionary.
            var segment = Create<ISegment, FakeSegment>();
            var fake = (FakeSegment)(object)segment;
            fake._values = new Dictionary<string, object>();
            foreach (var (name, value) in values)
            {
                fake._values[name] = value;
            }

            return segment;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            // Property getters arrive as get_ methods, so the prefix is removed to match the
            // recorded property names.
            var name = targetMethod.Name.StartsWith("get_") ? targetMethod.Name.Substring(4) : targetMethod.Name;
            if (_values.TryGetValue(name, out var value))
            {
                return value;
            }

            var type = targetMethod.ReturnType;
            // Value types get a zeroed instance, while void and reference types get null.
            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }
}

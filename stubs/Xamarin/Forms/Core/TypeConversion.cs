// Stand-in helper for Xamarin.Forms: the value conversions Forms makes when a value is set or bound
// (implicit operators such as string→ImageSource, numeric widening such as int→double, enums, strings, hex colours).
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    internal static class TypeConversion
    {
        static readonly ConcurrentDictionary<(Type, Type), MethodInfo> implicitOperators = new ConcurrentDictionary<(Type, Type), MethodInfo>();

        public static bool TryConvert(ref object value, Type targetType)
        {
            if (targetType == null || targetType == typeof(object))
                return true;
            if (value == null)
                return !targetType.IsValueType || Nullable.GetUnderlyingType(targetType) != null;
            if (targetType.IsInstanceOfType(value))
                return true;

            var underlying = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (underlying.IsInstanceOfType(value))
                return true;

            var op = FindImplicit(value.GetType(), underlying);
            if (op != null)
            {
                value = op.Invoke(null, new[] { value });
                return true;
            }

            if (underlying == typeof(string))
            {
                value = Convert.ToString(value, CultureInfo.CurrentCulture);
                return true;
            }

            if (underlying.IsEnum)
            {
                if (value is string name && Enum.TryParse(underlying, name, true, out var parsed))
                {
                    value = parsed;
                    return true;
                }
                if (value is IConvertible && value.GetType().IsPrimitive)
                {
                    value = Enum.ToObject(underlying, value);
                    return true;
                }
                return false;
            }

            if (underlying == typeof(Color) && value is string hex)
            {
                value = Color.FromHex(hex);
                return true;
            }

            if (value is IConvertible && (underlying.IsPrimitive || underlying == typeof(decimal)))
            {
                try
                {
                    value = Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
                    return true;
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                    return false;
                }
            }
            return false;
        }

        static MethodInfo FindImplicit(Type from, Type to) =>
            implicitOperators.GetOrAdd((from, to), key =>
            {
                var (source, target) = key;
                bool Fits(MethodInfo m) =>
                    m.Name == "op_Implicit" && target.IsAssignableFrom(m.ReturnType) &&
                    m.GetParameters() is var p && p.Length == 1 && p[0].ParameterType.IsAssignableFrom(source);
                return target.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(Fits)
                    ?? source.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(Fits);
            });
    }
}

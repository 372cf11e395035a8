/*
 * Immutable calendar value made of an id and a title. Two instances are equal only when both
 * strings match ordinally, and the hash code and the == and != operators follow the same rule, so
 * calendars behave consistently in sets, dictionaries and comparisons.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Dash.Data.Models.Interfaces;

namespace Dash.Data.Models
{
    public class Calendar : IEquatable<Calendar>
    {
        public string Id { get; }
        public string Title { get; }

        public Calendar(string id, string title)
        {
            Id = id;
            Title = title;
        }

        /// <summary>
        /// Stores the integer id as its string form, so new Calendar(5, "Work") equals new
        /// Calendar("5", "Work").
        /// </summary>
        public Calendar(int id, string title)
            : this(id.ToString(), title)
        { }

        public override string ToString()
        {
            // A null title displays as an empty string.
            return Title ?? string.Empty;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Calendar);
        }

        public bool Equals(Calendar other)
        {
            return other != null
                   && string.Equals(other.Id, Id)
                   && string.Equals(other.Title, Title);
        }

        public override int GetHashCode()
        {
            // Combines both fields with the 17/23 scheme. Unchecked lets the multiplication wrap
            // instead of throwing, and a null field contributes 0.
            unchecked
            {
                var hashCode = 17;
                hashCode = hashCode * 23 + (Id?.GetHashCode() ?? 0);
                hashCode = hashCode * 23 + (Title?.GetHashCode() ?? 0);
                return hashCode;
            }
        }

        public static bool operator ==(Calendar a, Calendar b)
        {
            // When a is null, the result is whether b is also null; the cast to object keeps that
            // test from calling this operator again.
            return a?.Equals(b) ?? (object)b == null;
        }

        public static bool operator !=(Calendar a, Calendar b)
        {
            return !(a == b);
        }
    }
}

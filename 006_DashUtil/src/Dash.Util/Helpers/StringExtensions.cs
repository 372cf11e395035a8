using System;
using System.Text.RegularExpressions;
using Dash.Common.Localization.Resources;
using Dash.Util.Values;
using Newtonsoft.Json.Linq;

namespace Dash.Util.Helpers
{
    /// <summary>
    /// String extension methods.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Valids the email address using a IETF RFC 5322 regex.
        /// Consult this https://stackoverflow.com/questions/16309682/email-regular-expression-does-not-include-letters-in-braces-or-brackets-precedi
        /// if emails cannot be validated due to inability to receive messages in braces or brackets within an email.
        /// </summary>
        /// <returns><c>true</c>, if email address was validated, <c>false</c> otherwise.</returns>
        /// <param name="emailAddress">Email address.</param>
        public static bool IsValidEmailAddress(this string emailAddress)
        {
            if (string.IsNullOrWhiteSpace(emailAddress))
            {
                return false;
            }

            // Local part is allowed characters in dot-separated runs with no empty run. Domain is
            // labels ending in a letters-only part of two or more characters, or four 1–3 digit
            // groups with no range check.
            const string validEmailRegex = "^[\\w!#$%&'*+\\-/=?\\^_`{|}~]+(\\.[\\w!#$%&'*+\\-/=?\\^_`{|}~]+)*" +
                //User
                "@" +
                    //Domain
                    "((([\\-\\w]+\\.)+[a-zA-Z]{2,})" + "|" +
                    //if the text after the @ symbol is an ip address
                    "(([0-9]{1,3}" +
                    "\\.){3}[0-9]{1,3}))" + "$";

            // The regex is built again on every call.
            var regex = new Regex(validEmailRegex);

            return regex.Match(emailAddress).Success;
        }

        /// <summary>
        /// <para>Determines if this text is null, whitespace, or is not available (N/A) displayed to the user.</para>
        /// </summary>
        /// <param name="value"></param>
        public static bool IsNullWhiteSpaceOrNotAvailable(this string value)
        {
            // Exact, case-sensitive comparison against both the localized NA and the fixed "N/A".
            return string.IsNullOrWhiteSpace(value) || value == LocalizedStrings.NA || value == Strings.NA;
        }

        /// <summary>
        /// Convert a string into JSON by looking for a "{" and "}"
        /// </summary>
        /// <param name="value">The source string to check</param>
        /// <param name="jObj">The JObject to return if it can be parsed</param>
        /// <returns>True if it can be parsed, otherwise false</returns>
        public static bool TryParseToJson(this string value, out JObject jObj)
        {
            var success = false;
            jObj = null;

            // Needs a non-null value, because Trim is called directly on it.
            value = value.Trim();
            if ((value.StartsWith("{") && value.EndsWith("}")) || //For object
                (value.StartsWith("[") && value.EndsWith("]")))    //For Array
            {
                try
                {
                    jObj = JObject.Parse(value);
                    success = true;
                }
                catch (Exception)
                {
                    success = false;
                }
            }

            return success;
        }
    }
}

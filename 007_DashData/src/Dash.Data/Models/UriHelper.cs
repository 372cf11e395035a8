/*
 * Extension method that sorts a Uri by its scheme into None, Web, DashMobile or Other.
 */
using System;

namespace Dash.Data.Models
{
    public static class UriHelper
    {
        public enum SchemaType
        {
            None = 0,
            Web = 1,
            DashMobile = 2,
            Other = Int32.MaxValue
        }

        public static SchemaType DetermineSchemaType(this Uri uri)
        {
            // A null Uri or a blank scheme gives None before any scheme test runs.
            if(String.IsNullOrWhiteSpace(uri?.Scheme))
                return SchemaType.None;
            
            if (uri.IsScheme("http") || uri.IsScheme("https"))
                return SchemaType.Web;
            
            // The comparison ignores case, so ALRETIA-DASH also matches. Any other scheme, such as
            // mailto, gives Other.
            if (uri.IsScheme("alretia-dash"))
                return SchemaType.DashMobile;

            return SchemaType.Other;
        }

        private static bool IsScheme(this Uri uri, string http)
        {
            return uri.Scheme.Equals(http, StringComparison.OrdinalIgnoreCase);
        }
    }
}

/*
 * Marker attribute with no data; only its presence matters.
 */
using System;

namespace Dash.Util
{
    public class WatchIgnore : Attribute
    {
        public WatchIgnore()
        {
        }
    }
}

/*
 * Immutable screen description that ExceptionHandler adds to a reported exception's Data under
 * "screen"; marked [Serializable].
 */
using System;

namespace Dash.Util
{
    /// <summary>
    /// Class that contains information about the screen.
    /// </summary>
    [Serializable]
    public class ScreenInfo
    {
        public string Scale { get; }
        public double Height { get; }
        public double Width { get; }
        public string Idiom { get; }

        public ScreenInfo(string scale, double height, double width, string idiom)
        {
            Scale = scale;
            Height = height;
            Width = width;
            Idiom = idiom;
        }
    }
}

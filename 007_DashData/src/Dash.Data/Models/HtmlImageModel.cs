/*
 * Read-only struct wrapping one image source string for HTML.
 */
namespace Dash.Data.Models
{
    public struct HtmlImageModel
    {
        public string Src { get; }

        public HtmlImageModel(string src)
        {
            Src = src;
        }
    }
}

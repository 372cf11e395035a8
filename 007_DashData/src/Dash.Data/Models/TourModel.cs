/*
 * Mutable tour item with an image, title, detail text, URL and a flag marking the last item.
 */
namespace Dash.Data.Models
{
    public class TourModel
    {
        public string Image { get; set; }

        public string Title { get; set; }

        public string Detail { get; set; }

        public string Url { get; set; }

        public bool IsLastItem { get; set; }
    }
}

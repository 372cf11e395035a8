/*
 * Maps a segment's cell background image name to layout margins as (left, top, right, bottom).
 * There are three lookups: the card background, the alert overlay and the shadow. Unknown names, a
 * null segment or a null background give zero margins. For every image, the shadow margin is the
 * background margin shifted to left 344 and right 13, with top +2 and bottom −2, taking the alert
 * margin as the base for alert images. For example, flight1's (100, 3, 15, 9) becomes (344, 5, 13,
 * 7). For each alert image, the background top is 57 more than its alert-overlay top, as in 60
 * against 3. Changing one table without the matching rows in the others breaks these offsets.
 */
using Dash.Data.Models.Interfaces;
using Xamarin.Forms;

namespace Dash.Forms.Helpers
{
    public static class SegmentExtensions
    {
        public static Thickness BgMargin(this ISegment segment)
		{
			//Thickness(left, top, right, bottom)
			switch (segment?.CellBackground)
			{
				case "img_card_flight1.png":
					return new Thickness(100, 3, 15, 9);
				case "img_card_flight4.png":
					return new Thickness(100, 10, 15, 9);
				case "img_card_flight2.png":
					return new Thickness(100, 10, 15, 15);
				case "img_card_trips_big1.png":
					return new Thickness(100, 3, 15, 4);
				case "img_card_flight5.png":
					return new Thickness(100, 3, 15, 9);
				case "img_card_flight3.png":
					return new Thickness(100, 10, 15, 4);
				case "img_card_trips_small.png":
					return new Thickness(100, 3, 15, 4);
				case "img_card_flight0.png":
					return new Thickness(100, 10, 15, 9);
				case "img_card_flightalert.png":
					return new Thickness(100, 60, 15, 9);
				case "img_card_flightalert4.png":
					return new Thickness(100, 67, 15, 4);
				case "img_card_flightalert3.png":
					return new Thickness(100, 67, 15, 9);
				case "img_card_flightalert2.png":
					return new Thickness(100, 60, 15, 4);
            }
            return new Thickness(0, 0, 0, 0);
        }

        /// <summary>
        /// Covers only the four alert images. Every other background gets zero margins here.
        /// </summary>
        public static Thickness BgAlertMargin(this ISegment segment)
        {
            switch (segment?.CellBackground)
            {
                case "img_card_flightalert.png":
                    return new Thickness(100, 3, 15, 9);
                case "img_card_flightalert4.png":
                    return new Thickness(100, 10, 15, 4);
                case "img_card_flightalert3.png":
                    return new Thickness(100, 10, 15, 9);
                case "img_card_flightalert2.png":
                    return new Thickness(100, 3, 15, 4);
            }
            return new Thickness(0, 0, 0, 0);
        }

        /// <summary>
        /// Keep each row in step with the matching row in BgMargin, or BgAlertMargin for alert
        /// images, as described above.
        /// </summary>
        public static Thickness BgShadowMargin(this ISegment segment)
		{
			//Thickness(left, top, right, bottom)
			switch (segment?.CellBackground)
			{
				case "img_card_flight1.png":
					return new Thickness(344, 5, 13, 7);
				case "img_card_flight4.png":
					return new Thickness(344, 12, 13, 7);
				case "img_card_flight2.png":
					return new Thickness(344, 12, 13, 13);
				case "img_card_trips_big1.png":
					return new Thickness(344, 5, 13, 2);
				case "img_card_flight5.png":
					return new Thickness(344, 5, 13, 7);
				case "img_card_flight3.png":
					return new Thickness(344, 12, 13, 2);
				case "img_card_trips_small.png":
					return new Thickness(344, 5, 13, 2);
				case "img_card_flight0.png":
					return new Thickness(344, 12, 13, 7);
				case "img_card_flightalert.png":
					return new Thickness(344, 5, 13, 7);
				case "img_card_flightalert4.png":
					return new Thickness(344, 12, 13, 2);
				case "img_card_flightalert3.png":
					return new Thickness(344, 12, 13, 7);
				case "img_card_flightalert2.png":
					return new Thickness(344, 5, 13, 2);
			}
            return new Thickness(0, 0, 0, 0);
        }
    }
}

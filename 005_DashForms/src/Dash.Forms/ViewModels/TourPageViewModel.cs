/*
 * Supplies the fixed pages of the app tour and the current carousel position, and announces
 * through MessagingCenter when the tour page goes away.
 */
using Dash.Common.Localization.Resources;
using Dash.Data.Models;

using Xamarin.Forms;

namespace Dash.Forms.ViewModels
{
    public sealed class TourPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Used as both the sender and the message name, so subscribers must listen with a string
        /// sender and this key.
        /// </summary>
        public const string DashTourClosed = "DashTourClosed";

        private int _position;
        public int Position
        {
            get => _position;
            set => SetProperty(ref _position, value);
        }

        internal static void OnDisappearing()
        {
            MessagingCenter.Send(DashTourClosed, DashTourClosed);
        }

        /// <summary>
        /// Four pages, built from localized strings each time the view model is created. Only the
        /// last page has IsLastItem set, and the first and last pages carry a link.
        /// </summary>
        public TourModel[] TourModelsList { get; }  =
            new[]
            {
                new TourModel
                {
                    Image = "img_logo_priledor.png",
                    Title = LocalizedStrings.Tour_Page1Title,
                    Detail = LocalizedStrings.Tour_Page1Detail,
                    Url = "https://news.example/announcement/",
                    IsLastItem = false
                },
                new TourModel
                {
                    Image = "img_tour_learnmore.png",
                    Title = LocalizedStrings.Tour_Page2Title, 
                    Detail = LocalizedStrings.Tour_Page2Detail,
                    IsLastItem = false
                },
                new TourModel
                {
                    Image = "img_tour_02.png",
                    Title = LocalizedStrings.Tour_Page3Title,
                    Detail = LocalizedStrings.Tour_Page3Detail,
                    IsLastItem = false
                },
                new TourModel
                {
                    Image = "img_tour_learnmore.png",
                    Title = LocalizedStrings.Tour_LearnMoreTitle,
                    Detail = LocalizedStrings.Tour_LearnMoreDetail,
                    Url = LocalizedStrings.Tour_LearnMoreUrl,
                    IsLastItem = true
                }

            };


    }
}

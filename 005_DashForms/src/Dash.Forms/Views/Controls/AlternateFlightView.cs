/*
 * Builds a white card for one flight option. A start-time badge sits on the left and an end-time
 * badge on the right, with a connector line between them, a stops label above the line and a
 * duration label below it. A full-width detail line runs underneath. Only the duration and detail
 * texts come from the optional segment. The time and stops labels are exposed as properties with
 * no text set here, and an optional binding context is applied to the view and every label at the
 * end.
 */
using System;
using System.Linq;
using Dash.Data.Models.Interfaces;
using Dash.Forms.Helpers;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Dash.Forms.Views.Controls
{
	public class AlternateFlightView : ContentView
    {
        public Label StartTimeLbl { get; }
        public Label EndTimeLbl { get; }
        public Label FlightStopsLbl { get; }
        public Label FlightDurationLbl { get; }
        public Label FlightDetailLbl { get; }

        /// <summary>
        /// Both arguments may be null. With no segment, the duration and detail labels stay empty,
        /// and with no binding context none is assigned.
        /// </summary>
        public AlternateFlightView(object bindingContext = null, ISegment segment = null){

            // The two badges size to their content in the outer columns, and the middle column
            // takes the remaining width. Row 0 holds the timeline and row 1 the detail line.
            var mainGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Auto},
                    new ColumnDefinition{ Width = GridLength.Star},
                    new ColumnDefinition{ Width = GridLength.Auto}
                },
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto},
                    new RowDefinition{Height = GridLength.Auto}
                },
                BackgroundColor = Color.White,
                Padding = new Thickness(5,5,5,1),
                VerticalOptions = LayoutOptions.Start
            };

            StartTimeLbl = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10,0),
                Style = Styles.WhiteLightMediumStyle
            };

            var startTimeBackground = new CachedImage
            {
                VerticalOptions = LayoutOptions.Center,
                Source = "im_timelabelbg.png"
            };

            var startLblBox = new Grid
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };

            // Both children share cell (0,0), and the child added later is drawn on top, so the
            // background image must be added before the label to keep the time visible.
            startLblBox.Children.Add(startTimeBackground, 0,0);
            startLblBox.Children.Add(StartTimeLbl, 0,0);


            // Looks up the footer entry whose key is exactly "duration". A null segment, a null
            // footer or no matching key all leave duration null.
            var duration = segment?.Footer?.FirstOrDefault(x => x.Key == "duration");

            FlightStopsLbl = new Label()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = Styles.BlackSmallLabelStyle,
            };


            // The negative left margin pulls this image 15 units past the edge of the middle
            // column so the connector reaches the start badge. The right-hand image mirrors this
            // toward the end badge.
            var connectLineLeft = new CachedImage
            {
                Margin = new Thickness(-15,0,0,0),
                Source = "im_timelabel_connect_left.png",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };

            var connectLineMid = new BoxView
            {
                BackgroundColor = Styles.PrimaryColor,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 3
            };

            var connectLineRight = new CachedImage
            {
                Margin = new Thickness(0,0,-15,0),
                Source = "im_timelabel_connect_right.png",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };

            // The duration text is shortened, so "2 hours 15 minutes" becomes "2 hr 15 min" and "1
            // hour 5 minutes" becomes "1 hr 5 min". "hours" is replaced before "hour" so it
            // doesn't become "hrs". A null value short-circuits the whole chain and leaves the
            // text null.
            FlightDurationLbl = new Label()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = Styles.BlackSmallLabelStyle,
                Text = duration?.Value?.Replace("hours","hr").Replace("minutes","min").Replace("hour","hr")
            };

            EndTimeLbl = new Label
            {
                Margin = new Thickness(10,0),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = Styles.WhiteLightMediumStyle
            };

            var endTimeBackground = new CachedImage
            {
                VerticalOptions = LayoutOptions.Center,
                Source = "im_timelabelbg2.png"
            };

            var endLblBox = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };

            endLblBox.Children.Add(endTimeBackground, 0,0);
            endLblBox.Children.Add(EndTimeLbl, 0,0);

            mainGrid.Children.Add(startLblBox,0,0);
            // The stops label, the three connector pieces and the duration label all share cell
            // (1,0). Their Start, Center and End vertical options keep the labels above and below
            // the centred line.
            mainGrid.Children.Add(FlightStopsLbl,1,0);
            mainGrid.Children.Add(connectLineLeft,1,0);
            mainGrid.Children.Add(connectLineMid,1,0);
            mainGrid.Children.Add(connectLineRight,1,0);
            mainGrid.Children.Add(FlightDurationLbl,1,0);
            mainGrid.Children.Add(endLblBox,2,0);


            FlightDetailLbl = new Label
            {
                Text = segment?.OperatedBy,
                Style = Styles.NormalGrayLabelStyle,
                HorizontalTextAlignment = TextAlignment.Center
            };

            mainGrid.Children.Add(FlightDetailLbl,0,1);
            Grid.SetColumnSpan(FlightDetailLbl, 3);

            Content = mainGrid;

            VerticalOptions = LayoutOptions.Center;
            // The negative vertical margin lets neighbouring views overlap this one by 25 units
            // above and below.
            Margin = new Thickness(0,-25);

            if(bindingContext != null){
                BindingContext = bindingContext;
                StartTimeLbl.BindingContext = bindingContext;
                EndTimeLbl.BindingContext = bindingContext;
                FlightStopsLbl.BindingContext = bindingContext;
                FlightDurationLbl.BindingContext = bindingContext;
                FlightDetailLbl.BindingContext = bindingContext;
            }
        }
    }
}

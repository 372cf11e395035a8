/*
 * Builds an unbound cell that shows one flight connection as a vertical stack of five blocks:
 * total travel time, a colored flight band, seats, a depart/arrive row and a closing separator.
 * Only the title labels get text here. The six public labels start empty and must be filled
 * through their properties after construction, because the constructor sets up no bindings. Each
 * block is its own StackLayout, and the order of the root's Children sets the order on screen.
 */
using Xamarin.Forms;
using Dash.Forms.Helpers;
using Dash.Common.Localization.Resources;

namespace Dash.Forms.Views.Cells
{
	public class FlightConnectionDetailCell : ViewCell
	{
		/// <summary>
		/// The six get-only label properties are assigned once in the constructor and are the only
		/// handles callers have for writing the connection's values.
		/// </summary>
		public Label TravelTimeInfoLbl { get; }
		public Label FlightLbl { get; }
		public Label FlightDetailLbl { get; }
		public Label SeatsInfoLbl { get; }
		public Label DepartInfoLbl { get; }
		public Label ArriveInfoLbl { get; }

		public FlightConnectionDetailCell()
		{
			#region tiempo total de viaje
			var titleTravelTimeLbl = new Label
			{
				Text = LocalizedStrings.TravelTime,
				Style = Styles.BlackBoldLabelStyle,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				HorizontalTextAlignment = TextAlignment.Center
			};

			// Created with no text and no binding, so its value appears only when it is set
			// through TravelTimeInfoLbl.
			TravelTimeInfoLbl = new Label
			{
				Style = Styles.BlackLightLabelStyle,
				HorizontalTextAlignment = TextAlignment.Center
			};

			var travelTimeStackLayout = new StackLayout
			{
				Padding = new Thickness(0, 10),
				Spacing = 5,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Children = { titleTravelTimeLbl, TravelTimeInfoLbl }
			};
			#endregion
			#region tiempo de vuelo
			// White text overrides the shared style's text color, because this label and
			// FlightDetailLbl sit on the Styles.InfoColor background of flightStackLayout. The
			// initial Text can be replaced through the public property.
			FlightLbl = new Label
			{
				Text = LocalizedStrings.TravelTime,
				Style = Styles.BlackBoldLabelStyle,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Color.White
			};

			FlightDetailLbl = new Label
			{
				Style = Styles.BlackLightLabelStyle,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Color.White
			};

			// FillAndExpand, unlike the CenterAndExpand of the other blocks, lets the colored
			// background span the cell's width instead of shrinking to the two labels.
			var flightStackLayout = new StackLayout
			{
				Padding = new Thickness(0, 10),
				Spacing = 5,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Styles.InfoColor,
				Children = { FlightLbl, FlightDetailLbl }
			};
			#endregion
			#region asientos
			// The width request is the screen width from ScreenHelper, so the line runs edge to
			// edge even though seatsStackLayout is centered. It is the block's last child, so it
			// separates the seats from the depart/arrive row.
			var seatsBoxView = new BoxView
			{
				Style = Styles.GrayHorizontalSeparator,
				WidthRequest = ScreenHelper.Instance.Width
			};

			var titleSeatslLbl = new Label
			{
				Margin = new Thickness(0,5),
				Text = LocalizedStrings.Seats,
				Style = Styles.BlackBoldLabelStyle,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				HorizontalTextAlignment = TextAlignment.Center
			};

			SeatsInfoLbl = new Label
			{
				Style = Styles.BlackLightLabelStyle,
				HorizontalTextAlignment = TextAlignment.Center,
			};

			var seatsStackLayout = new StackLayout
			{
				Spacing = 5,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Children = { titleSeatslLbl, SeatsInfoLbl, seatsBoxView }
			};
			#endregion
			#region partida
			var titleDepartLbl = new Label
			{
				Text = LocalizedStrings.Depart,
				Style = Styles.BlackBoldLabelStyle,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				HorizontalTextAlignment = TextAlignment.Center
			};

			DepartInfoLbl = new Label
			{
				Style = Styles.BlackLightLabelStyle,
				HorizontalTextAlignment = TextAlignment.Center,
			};

			// Placed between the depart and arrive blocks in the horizontal row.
			var VerticalBoxView = new BoxView
			{
				Style = Styles.GrayVerticalSeparator
			};

			var departStackLayout = new StackLayout
			{
				Padding = 10,
				Spacing = 5,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Children = { titleDepartLbl, DepartInfoLbl }
			};
			#endregion
			#region llegada
			var titleArriveLbl = new Label
			{
				Text = LocalizedStrings.Arrive,
				Style = Styles.BlackBoldLabelStyle,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				HorizontalTextAlignment = TextAlignment.Center
			};

			ArriveInfoLbl = new Label
			{
				Style = Styles.BlackLightLabelStyle,
				HorizontalTextAlignment = TextAlignment.Center,
			};

			var arriveStackLayout = new StackLayout
			{
				Padding = 10,
				Spacing = 5,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Children = { titleArriveLbl, ArriveInfoLbl }
			};
			#endregion

			// Repeats the full-width separator from the seats block and closes the cell at the
			// bottom.
			var boxView = new BoxView
			{
				Style = Styles.GrayHorizontalSeparator,
				WidthRequest = ScreenHelper.Instance.Width
			};

			// Departure goes on the left and arrival on the right.
			var stackLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children = { departStackLayout, VerticalBoxView, arriveStackLayout }
			};

			// Spacing 0 makes the blocks touch, so the colored band meets its neighbours with no
			// gap. The blocks' own padding supplies the vertical room.
			View = new StackLayout
			{
				Spacing = 0,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Children = { travelTimeStackLayout, flightStackLayout, seatsStackLayout, stackLayout, boxView }
			};
		}
	}
}

/*
 * Builds the alternate-flights screen for one segment. An AlternateFlightsViewModel is created
 * from the segment and becomes the page's binding context, and the controls take their state from
 * its properties rather than holding it themselves. The banner, filter controls, current flight
 * and busy indicator sit in the ListView header so they scroll with the results, and a no-results
 * label sits in the footer. The filter panel is built once, then attached or detached whenever the
 * view model raises a change for IsFilteringEnabled. The departure range is pushed to the view
 * model only when a slider drag ends, and tapping a result opens a detail page behind a static
 * busy flag.
 */
namespace Dash.Forms.Views
{
    using System;

    using Dash.Common.Localization.Resources;
    using Dash.Data.Models.Interfaces;
    using Dash.Forms.Helpers;
    using Dash.Forms.ValueConverters;
    using Dash.Forms.ViewModels;
    using Dash.Forms.Views.Cells;
    using Dash.Forms.Views.Controls;
    using Dash.Util;
    using Dash.Util.Helpers;

    using FFImageLoading.Forms;

    using Xamarin.Forms;
    using Xamarin.RangeSlider.Common;
    using Xamarin.RangeSlider.Forms;

    public class AlternateFlightsPage : BaseBackNavBarContentPage
    {
        #region Fields

        readonly AlternateFlightsViewModel _alternateFlightsVm;
        /// <summary>
        /// Static, so the flag is shared by every instance of this page; while it is true, the
        /// ItemTapped handler returns at once and no further detail page is pushed.
        /// </summary>
        public static bool AlternateFlightIsBusy;
        /// <summary>
        /// Holds the stop switches and the departure slider. It is built once in the constructor
        /// and moved in and out of _formContainer by ShowFilterForm, so its controls and bindings
        /// persist while it is hidden.
        /// </summary>
        readonly StackLayout _filterFormContainer;
        /// <summary>
        /// Always contains lineOne; the filter panel is appended after it while filtering is on.
        /// </summary>
        readonly StackLayout _formContainer;

        #endregion

        #region Constructors

        public AlternateFlightsPage(string pageTitle, int selectedIndex, ISegment segment) : base(pageTitle, selectedIndex)
        {
            // The view model is created before any binding below, since every SetBinding path on
            // this page resolves against it.
            _alternateFlightsVm = new AlternateFlightsViewModel(segment);
            BindingContext = _alternateFlightsVm;

            // Header
            var imageBannerPageHeader = new ImageBannerWithHeroIcon(false, true)
            {
                BadgeImg = { Source = "im_badges_flight.png" }
            };

            var lblAllAirlines = new Label
            {
                Style = Styles.BlackSmallLabelStyle,
                Text = LocalizedStrings.AllAirlines,
                VerticalTextAlignment = TextAlignment.Center
            };

            // Its toggle state comes from ShowAllAirlines through the TwoWay binding set later,
            // and its enabled state is derived from IsBusy.
            var switchAllAirlines = new Switch
            {
                BindingContext = _alternateFlightsVm,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            var btnFilterResults = new Button
            {
                VerticalOptions = LayoutOptions.Center,
                Text = LocalizedStrings.FilterResults,
                FontFamily = Styles.DefaultFontFamily,
                TextColor = Styles.LinkColor
            };

            // Line 1
            var lineOne = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = {lblAllAirlines, switchAllAirlines, btnFilterResults },
                Padding = 10
            };

            // Line 2
            var lblNonstopFlights = new Label
            {
                Style = Styles.BlackSmallLabelStyle,
                Text = LocalizedStrings.Nonstop,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            // IsToggled = true is only the value before binding; the TwoWay binding to
            // ShowNonstopFlights below replaces it with the view model's value as soon as it is
            // set.
            var switchNonstopFlightsFilterSetting = new Switch
            {
                BindingContext = _alternateFlightsVm,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                IsToggled = true
            };

            var lblOneStopFlights = new Label
            {
                Style = Styles.BlackSmallLabelStyle,
                Text = LocalizedStrings.OneStop,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            var switchOneStopFlightsFilterSetting = new Switch
            {
                BindingContext = _alternateFlightsVm,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                IsToggled = true
            };

            var lblTwoStopFlights = new Label
            {
                Style = Styles.BlackSmallLabelStyle,
                Text = LocalizedStrings.TwoStops,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            var switchTwoStopFlightsFilterSetting = new Switch
            {
                BindingContext = _alternateFlightsVm,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                IsToggled = true
            };


            var lineTwo = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    lblNonstopFlights, switchNonstopFlightsFilterSetting, lblOneStopFlights,
                    switchOneStopFlightsFilterSetting, lblTwoStopFlights, switchTwoStopFlightsFilterSetting
                }
            };

            // Line 3
            var lblDepartureTime = new Label { Text = LocalizedStrings.DepartureTime, Style = Styles.BlackSmallLabelStyle };

            // The fixed bounds and starting values here are replaced by the Minimum, Maximum,
            // Lower and Upper bindings set further down. FormatLabel routes the text shown above
            // each thumb through FormatTime.
            var departureTimeRangeSlider = new RangeSlider
            {
                BindingContext = _alternateFlightsVm,
                FormatLabel = FormatTime,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                MinimumValue = 0f,
                LowerValue = 0f,
                MaximumValue = 1439f,
                UpperValue = 1439f,
                StepValue = 1f,
                StepValueContinuously = false,
                ShowTextAboveThumbs = true,
                TextSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), 
                MaterialUI = true,
                BarHeight = 10
            };

            _filterFormContainer = new StackLayout
            {
                Children = { lineTwo, lblDepartureTime, departureTimeRangeSlider },
                Padding = 10
            };

            // Starts with only lineOne; the filter panel appears only after IsFilteringEnabled
            // turns true.
            _formContainer = new StackLayout
            {
                Children = { lineOne }
            };

            var separatorA = new Separator();

            // Current flight
            var lblCurrentFlight = new Label
            {
                Text = LocalizedStrings.CurrentFlight,
                Style = Styles.BlackSmallLabelStyle,
                Margin = new Thickness(10,10,10,0)
            };

            var currentFlightView = new AlternateFlightView(_alternateFlightsVm, segment);

            // Results
            var indicatorIsBusy = new ActivityIndicator();

            var lblAlternateFlights = new Label
            {
                Text = LocalizedStrings.AlternateFlights,
                Style = Styles.BlackSmallLabelStyle,
                Margin = new Thickness(10, 10, 10, 0)
            };

            // Used as the ListView Header, so the banner, form, current flight and busy indicator
            // scroll together with the results instead of staying fixed.
            var noFlightResultsStackLayout = new StackLayout
            {
                Children = { imageBannerPageHeader, _formContainer, separatorA, lblCurrentFlight, currentFlightView, indicatorIsBusy, lblAlternateFlights },
                Spacing = 0
            };

            var lblNoFlights = new Label
            {
                Text = LocalizedStrings.NoResults,
                Style = Styles.BlackSmallLabelStyle,
                Margin = 12,
                HorizontalTextAlignment = TextAlignment.Center
            };

            // RecycleElement reuses cells as rows scroll, so CreateTripCell only sets up bindings,
            // and per-row data arrives through each reused cell's BindingContext. The footer label
            // is shown or hidden through NoFlightsVisibility.
            var alternateFlightsListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows = true,
                Header = noFlightResultsStackLayout,
                ItemTemplate = new DataTemplate(CreateTripCell),
                SeparatorVisibility = SeparatorVisibility.None,
                Footer = lblNoFlights,
                BackgroundColor = Styles.PearlColor
            };

            // Hook event handler to ItemTapped so we can Deselect the SelectedItem (to avoid background from turning blue)
           
            alternateFlightsListView.ItemTapped += async (sender, e) =>
            {
                // The check and the set both run before any await, so a second tap that arrives
                // during navigation is dropped.
                if (AlternateFlightIsBusy)
                {
                    return;
                }
                AlternateFlightIsBusy = true;

                // The as-cast yields null if the tapped item is not a FlightCollection, and that
                // null is passed on to the detail page.
                var alternateFlight = e.Item as Data.Models.Dto.FlightCollection;

                alternateFlightsListView.SelectedItem = null;

                // The banner image and hero icon are passed along so the detail page can show the
                // same header artwork.
                await Navigator.PushPageAsync(
                    this.Navigation,
                    new AlternateFlightsDetailPage(
                        LocalizedStrings.FlightDetails,
                        Navigator.TabIndex.AllTrips,
                        alternateFlight,
                        _alternateFlightsVm.BannerImage,
                        _alternateFlightsVm.HeroIcon));
            };

            indicatorIsBusy.BindingContext = _alternateFlightsVm;
            lblAlternateFlights.BindingContext = _alternateFlightsVm;
            // These paths use nameof on view model members, so renaming a property updates them.
            // The cell bindings in CreateTripCell mix nameof with plain strings, and those strings
            // would not follow a rename.
            alternateFlightsListView.SetBinding(ListView.ItemsSourceProperty, nameof(_alternateFlightsVm.FlightList));
            indicatorIsBusy.SetBinding(ActivityIndicator.IsRunningProperty, nameof(_alternateFlightsVm.IsBusy));
            indicatorIsBusy.SetBinding(View.IsVisibleProperty, nameof(_alternateFlightsVm.IsBusy));
            lblAlternateFlights.SetBinding(VisualElement.IsVisibleProperty, nameof(_alternateFlightsVm.Visibility));
            
            imageBannerPageHeader.BindingContext = _alternateFlightsVm;
            // The titles, description and background are copied once rather than bound, so later
            // view model changes do not reach them; only HeroIcon below is bound and keeps
            // updating.
            imageBannerPageHeader.FirstTitle.Text = _alternateFlightsVm.BannerFirstTitle;
            imageBannerPageHeader.SecondTitle.Text = _alternateFlightsVm.BannerSecondTitle;
            imageBannerPageHeader.Detail.Text = _alternateFlightsVm.BannerDescription;
            imageBannerPageHeader.BackgroundImg.Source = _alternateFlightsVm.BannerImage;
            imageBannerPageHeader.HeroIcon.SetBinding(CachedImage.SourceProperty, nameof(_alternateFlightsVm.HeroIcon));


            lblNoFlights.BindingContext = _alternateFlightsVm;

            switchAllAirlines.SetBinding(Switch.IsToggledProperty, nameof(_alternateFlightsVm.ShowAllAirlines), BindingMode.TwoWay);
            switchNonstopFlightsFilterSetting.SetBinding(Switch.IsToggledProperty, nameof(_alternateFlightsVm.ShowNonstopFlights), BindingMode.TwoWay);
            switchOneStopFlightsFilterSetting.SetBinding(Switch.IsToggledProperty, nameof(_alternateFlightsVm.ShowOneStopFlights), BindingMode.TwoWay);
            switchTwoStopFlightsFilterSetting.SetBinding(Switch.IsToggledProperty, nameof(_alternateFlightsVm.ShowTwoStopFlights), BindingMode.TwoWay);

            // Converts IsBusy into the enabled state of the all-airlines switch and the filter
            // button.
            var invertedValueConverter = new InverseConverter(new BooleanConverter());

            switchAllAirlines.SetBinding(View.IsEnabledProperty, nameof(_alternateFlightsVm.IsBusy), BindingMode.OneWay, invertedValueConverter);
            // Each stop switch's enabled state follows its matching Contains property in the
            // default OneWay mode, independent of IsBusy.
            switchNonstopFlightsFilterSetting.SetBinding(View.IsEnabledProperty, nameof(_alternateFlightsVm.ContainsNonstopFlights));
            switchOneStopFlightsFilterSetting.SetBinding(View.IsEnabledProperty, nameof(_alternateFlightsVm.ContainsOneStopFlights));
            switchTwoStopFlightsFilterSetting.SetBinding(View.IsEnabledProperty, nameof(_alternateFlightsVm.ContainsTwoStopFlights));

            btnFilterResults.SetBinding(View.IsEnabledProperty, nameof(_alternateFlightsVm.IsBusy), BindingMode.OneWay, invertedValueConverter);
            // The button runs ToggleFilteringCommand and takes its text from FilterButtonText. The
            // panel itself is shown through ViewModel_PropertyChanged, not through this binding.
            btnFilterResults.SetBinding(Button.CommandProperty, nameof(_alternateFlightsVm.ToggleFilteringCommand));
            btnFilterResults.SetBinding(Button.TextProperty, nameof(_alternateFlightsVm.FilterButtonText));

            // Subscribed so the page can add or remove the filter panel when the filtering flag
            // changes.
            _alternateFlightsVm.PropertyChanged += ViewModel_PropertyChanged;

            departureTimeRangeSlider.SetBinding(RangeSlider.MinimumValueProperty, nameof(_alternateFlightsVm.DepartureTimeMinimumValue));
            departureTimeRangeSlider.SetBinding(RangeSlider.MaximumValueProperty, nameof(_alternateFlightsVm.DepartureTimeMaximumValue));
            // Lower and Upper are TwoWay, so dragging keeps the view model's stored values
            // current. DragCompleted separately calls SetDepartureTimeRange once per finished drag
            // rather than for every step.
            departureTimeRangeSlider.SetBinding(RangeSlider.LowerValueProperty, nameof(_alternateFlightsVm.DepartureTimeLowerValue), BindingMode.TwoWay);
            departureTimeRangeSlider.SetBinding(RangeSlider.UpperValueProperty, nameof(_alternateFlightsVm.DepartureTimeUpperValue), BindingMode.TwoWay);
            departureTimeRangeSlider.DragCompleted += DepartureTimeRangeSlider_DragCompleted;

            // Bind current flight
            currentFlightView.StartTimeLbl.SetBinding(Label.TextProperty, nameof(_alternateFlightsVm.CurrentFlightStartTime));
            currentFlightView.EndTimeLbl.SetBinding(Label.TextProperty, nameof(_alternateFlightsVm.CurrentFlightEndTime));
            currentFlightView.FlightDetailLbl.SetBinding(Label.TextProperty, nameof(_alternateFlightsVm.CurrentFlightCompany));
            
            lblNoFlights.SetBinding(VisualElement.IsVisibleProperty, nameof(_alternateFlightsVm.NoFlightsVisibility));

            currentFlightView.FlightStopsLbl.SetBinding(Label.TextProperty, nameof(_alternateFlightsVm.FlightConnectionTitle));
            
            // Places the list in the base page's MainView; everything else on this page lives in
            // the list's header and footer.
            MainView.Content = alternateFlightsListView;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Reacts only to IsFilteringEnabled; other property changes reach the controls through
        /// their bindings.
        /// </summary>
        void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(AlternateFlightsViewModel.IsFilteringEnabled))
            {
                ShowFilterForm();
            }
        }

        /// <summary>
        /// Reads the current IsFilteringEnabled value, then attaches the panel below lineOne when
        /// it is true and detaches it when it is false.
        /// </summary>
        void ShowFilterForm()
        {
            if (_alternateFlightsVm.IsFilteringEnabled)
            {
                _formContainer.Children.Add(_filterFormContainer);
            }
            else
            {
                _formContainer.Children.Remove(_filterFormContainer);
            }
        }

        /// <summary>
        /// Sends both thumb values to the view model after the user lets go. For example, a drag
        /// ending at 300 and 900 calls SetDepartureTimeRange(300, 900).
        /// </summary>
        void DepartureTimeRangeSlider_DragCompleted(object sender, EventArgs e)
        {
            var slider = ((RangeSlider)sender);

            if (sender != null) _alternateFlightsVm.SetDepartureTimeRange(slider.LowerValue, slider.UpperValue);
        }

        /// <summary>
        /// Both thumbs share this formatter, so the thumb argument is ignored and only the value is
        /// formatted.
        /// </summary>
        static string FormatTime(Thumb thumb, float value)
        {
            return value.ToFormattedTimeString();
        }

        /// <summary>
        /// The DataTemplate calls this for each cell it creates. The ListView replaces the
        /// BindingContext set here with the row's FlightCollection, so the paths below resolve
        /// against the row item, not the whole list.
        /// </summary>
        Cell CreateTripCell()
        {
            var cell = new ConnectionCell
            {
                BindingContext = _alternateFlightsVm.FlightList
            };

            cell.ViewDetail.EndTimeLbl.SetBinding(Label.TextProperty, "EndTimeFormatted");
            cell.ViewDetail.StartTimeLbl.SetBinding(Label.TextProperty, "StartTimeFormatted");
            cell.ViewDetail.FlightDurationLbl.SetBinding(Label.TextProperty, "TravelTime");
            cell.ViewDetail.FlightDetailLbl.SetBinding(Label.TextProperty, nameof(Data.Models.Dto.FlightCollection.AirlineSeatsDescription));
            cell.ViewDetail.FlightStopsLbl.SetBinding(Label.TextProperty, nameof(Data.Models.Dto.FlightCollection.FlightConnectionTitle));
            
            return cell;
        }
        /// <summary>
        /// Logs a screen view each time the page appears, including on return from the detail page.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            AnalyticsTracker.Instance.TrackScreenView("Alternate Flights");
        }

        /// <summary>
        /// The null-conditional call tolerates a missing view model. IsBusyLock is reset whenever
        /// the page disappears, whether by back navigation or by pushing the detail page.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _alternateFlightsVm?.OnDisappearing();
            FloatingButtonScreen.IsBusyLock = false;
        }

        #endregion
    }
}

/*
 * Builds a row of tappable icons that sits over a semi-transparent overlay and offers actions for
 * the current trip or segment. CreateUI turns the given tools into icons, then adds fixed actions
 * (calendar, trip prep, share, alternate flights, check-in, cancellation, invoices) according to
 * the object passed in. It swaps them into Children on the main thread. Each action's command
 * takes the static busy lock through LockFab, which also cancels any pending segment load.
 * CloseFab then raises Close, hides the control and releases the lock. A tap on the overlay
 * background also runs CloseFab.
 */
using Dash.Data.Models.Interfaces;
using FFImageLoading.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dash.Data;
using Dash.Forms.Helpers;
using Dash.Util;
using Xamarin.Essentials;
using Xamarin.Forms;
using LocalizedStrings = Dash.Common.Localization.Resources.LocalizedStrings;
using Styles = Dash.Forms.Helpers.Styles;

namespace Dash.Forms.Views.Controls
{
    /// <summary>
    /// The layout wraps its icons horizontally, and RefreshActionButtons can rebuild it for new
    /// tools and context without creating a new instance.
    /// </summary>
    public class FloatingButtonScreen : WrapLayout
    {
        /// <summary>
        /// Static, so one running action blocks taps on every instance until CloseFab clears it.
        /// </summary>
        public static bool IsBusyLock { get; internal set; }
        /// <summary>
        /// Raised from CloseFab before the control hides itself, so the host can react to every
        /// dismissal, including background taps.
        /// </summary>
        public EventHandler Close;
        public ISegment TripSegment { get; set; }
        public ITrip Trip { get; set; }
        /// <summary>
        /// Holds the array last passed to CreateUI, even when it is null and no icons were built.
        /// </summary>
        public Data.Models.Dto.BaseTool[] ToolCollection { get; private set; }
        /// <summary>
        /// Set from outside; LockFab cancels and disposes it when an action starts, so a pending
        /// segment load does not compete with navigation.
        /// </summary>
        public CancellationTokenSource LoadSegmentCts { get; internal set; }

        private readonly INavigation _navigation;
        /// <summary>
        /// Icons collected during CreateUI; they are copied into Children in one main-thread step
        /// at the end of CreateUI.
        /// </summary>
        private readonly List<ContextualServiceIcon> _contextualServices = new List<ContextualServiceIcon>();

        /// <summary>
        /// A null toolsToShow leaves the overlay styled but with no icons and no background tap
        /// handler.
        /// </summary>
        public FloatingButtonScreen(
            INavigation navigation,
            Data.Models.Dto.BaseTool[] toolsToShow = null,
            object objectParameter = null,
            int pageReference = Navigator.TabIndex.MyTrip)
        {
            _navigation = navigation;

            // Black at 80% opacity, so the page behind stays faintly visible under the icons.
            BackgroundColor = new Color(0, 0, 0, 0.8);
            Padding = new Thickness(5, 15, 5, 10);
            Spacing = 15;
            Orientation = StackOrientation.Horizontal;

            CreateUI(toolsToShow, objectParameter, pageReference);
        }

        /// <summary>
        /// Clears the current icons and rebuilds them from the new tools and context object.
        /// </summary>
        public void RefreshActionButtons(
            Data.Models.Dto.BaseTool[] toolsToShow,
            object objectParameter,
            int pageReference = Navigator.TabIndex.MyTrip)
        {
            Children.Clear();
            // CreateUI only appends to this list, so without this clear the old icons would be
            // shown again beside the new ones.
            _contextualServices.Clear();

            CreateUI(toolsToShow, objectParameter, pageReference);
        }

        /// <summary>
        /// objectParameter decides which context actions appear: an ISegment is handled first,
        /// otherwise an ITrip, otherwise only tool and calendar icons are possible.
        /// </summary>
        private void CreateUI(
            Data.Models.Dto.BaseTool[] toolsToShow,
            object objectParameter,
            int pageReference)
        {
            // Both casts run on the same object; the segment branch below wins whenever
            // TripSegment is non-null.
            TripSegment = objectParameter as ISegment;
            Trip = objectParameter as ITrip;
            ToolCollection = toolsToShow;

            // Returning here skips every icon, including the calendar, share and invoice actions,
            // not just the tool icons.
            if (toolsToShow == null)
            {
                return;
            }

            ConfigureBackgroundTapsToCloseFab();

            // Icons keep the order of toolsToShow; tools whose Icon has no case in
            // CreateContextualServiceIcon come back null and are dropped.
            foreach (var tool in toolsToShow)
            {
                ContextualServiceIcon contextualServiceIcon = CreateContextualServiceIcon(tool, pageReference);
                AddContextualServiceToPage(contextualServiceIcon);
            }

            // The calendar icon appears only when there is a segment or a trip with at least one
            // segment.
            AddCalendarContextualService(pageReference);

            // A null user makes the comparison false, so trip prep is hidden unless the flag is
            // explicitly true.
            if (Data.DataCache.Instance.User?.EnableTripPrep == true)
            {
                AddTripPrepContextualService();
            }

            // Starts empty so that, with neither a segment nor a trip, no invoice icons are added.
            var pnrLocators = new string[0];

            if (TripSegment != null)
            {
                // Sharing is offered when the owning trip has no user id or its user id equals the
                // stored user token.
                if (string.IsNullOrEmpty(TripSegment.Parent?.Parent?.UserId) ||
                    TripSegment.Parent.Parent.UserId == Helpers.Settings.UserToken)
                {
                    AddShareContextualService(pageReference);
                }

                // Alternate flights need both a flight segment and the segment's own visibility
                // flag.
                if (TripSegment.SegmentType == "flight" && TripSegment.AlternateFlightsVisibility)
                {
                    AddAlternateFlightsContextualService(TripSegment, pageReference);
                }

                // Check-in needs the visibility flag and a non-null CheckIn, which the check-in
                // page receives through the segment.
                if (TripSegment.CheckInVisibility && TripSegment.CheckIn != null)
                {
                    AddCheckInContextualService();
                }

                // Without a parent trip, a segment gets no cancellation or invoice icons.
                if (TripSegment.Parent != null)
                {
                    if (TripSegment.Parent.Cancellable)
                    {
                        AddCancellationRequestService(TripSegment.Parent.TripId);
                    }

                    // A segment uses its parent's TripId as one locator, without the underscore
                    // split applied to trips below.
                    pnrLocators = new[] { TripSegment.Parent.TripId };
                }
            }
            else if (Trip != null)
            {
                if (string.IsNullOrEmpty(Trip.Parent?.UserId) || Trip.Parent.UserId == Helpers.Settings.UserToken)
                {
                    AddShareContextualService(pageReference);
                }

                if (Trip.Cancellable)
                {
                    AddCancellationRequestService(Trip.TripId);
                }

                // A trip id such as "ABC123_DEF456" yields two locators, "ABC123" and "DEF456", so
                // each can get its own invoice icon; a null id yields none.
                pnrLocators = Trip.TripId?.Split('_') ?? new string[0];
            }

            // Each locator adds an icon only if a cached invoice matches it, so the number of
            // invoice icons can be smaller than the number of locators.
            if (pnrLocators.Length > 0)
            {
                foreach (var pnrLocator in pnrLocators)
                {
                    AddInvoiceContextualService(pnrLocator);
                }
            }

            // The swap is posted to the main thread, and Children is cleared again there so only
            // the freshly built icons remain when it runs.
            Device.BeginInvokeOnMainThread(() =>
            {
                Children.Clear();
                foreach (ContextualServiceIcon icon in _contextualServices)
                {
                    Children.Add(icon);
                }
            });
        }

        /// <summary>
        /// Clearing before adding keeps one background tap handler even after repeated rebuilds, so
        /// one tap closes the overlay once.
        /// </summary>
        private void ConfigureBackgroundTapsToCloseFab()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var tapGestureRecognizer = new TapGestureRecognizer
                {
                    Command = new Command(CloseFab)
                };

                GestureRecognizers.Clear();
                GestureRecognizers.Add(tapGestureRecognizer);
            });
        }

        /// <summary>
        /// Private constructor; icons are built only through Create, which also attaches the tap
        /// command.
        /// </summary>
        private class ContextualServiceIcon : StackLayout
        {
            /// <summary>
            /// Defaults are 70 by 70; iOS uses 60 and 75.
            /// </summary>
            private ContextualServiceIcon(string image, string text)
            {
                double containerHeight = 70;
                double containerWidth = 70;

                // On iOS the label also switches to the extra-small custom font size further down.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    containerHeight = 60;
                    containerWidth = 75;
                }

                WidthRequest = containerHeight;
                HeightRequest = containerWidth;

                var icon = new CachedImage
                {
                    Source = image
                };

                var textLabel = new Label
                {
                    Text = text,
                    TextColor = Color.White,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontFamily = Styles.DefaultFontFamily
                };

                Padding = new Thickness(0, 10);
                if (Device.RuntimePlatform == Device.iOS)
                {
                    textLabel.FontSize = Styles.CustomFontSize.Xs;
                }

                Children.Add(icon);
                Children.Add(textLabel);
            }

            /// <summary>
            /// Clearing the recognizers first leaves exactly one tap handler, bound to the given
            /// command.
            /// </summary>
            public static ContextualServiceIcon Create(string image, string text, Command command)
            {
                var iconWithText = new ContextualServiceIcon(image, text);

                iconWithText.GestureRecognizers.Clear();
                iconWithText.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = command
                });

                return iconWithText;
            }
        }

        /// <summary>
        /// The command reads Trip and TripSegment when tapped, so it uses the context current at
        /// that moment, not at creation.
        /// </summary>
        private void AddCalendarContextualService(int pageReference)
        {
            var command = new Command(async (obj) =>
            {
                // Include entire trip, if available when launching the add to calendar page
                ISegment[] segments = Trip?.Segments ?? (TripSegment != null ? new[] { TripSegment } : new ISegment[0]);
                // The trip's segments are preferred; a lone segment becomes a one-item array, and
                // neither gives an empty array.
                await OpenToolPageAsync(new AddToCalendarPage(LocalizedStrings.AddToCalendar, pageReference, segments));
            });

            // A null Trip or Segments makes the lifted comparison false, so this needs real
            // segments or a segment.
            if (Trip?.Segments?.Length > 0 || TripSegment != null)
            {
                ContextualServiceIcon contextualServiceIcon = ContextualServiceIcon.Create(
                    "bt_toolsmenu_calendar.png",
                    LocalizedStrings.AddToCalendar,
                    command);

                AddContextualServiceToPage(contextualServiceIcon);
            }
        }

        /// <summary>
        /// The navigation runs inside SafelyPerformAsync, so it takes the busy lock and closes the
        /// overlay afterwards, with errors reported rather than thrown.
        /// </summary>
        private void AddTripPrepContextualService()
        {
            var command = new Command(async () =>
            {
                await SafelyPerformAsync(async () => await Navigator.NavigateToTripPrep(_navigation));
            });
            var icon = ContextualServiceIcon.Create("bt_toolsmenu_tripprep.png", "COVID-19 Journey Prep", command);

            AddContextualServiceToPage(icon);
        }

        /// <summary>
        /// Runs only when the segment has check-in data and the flag allows it.
        /// </summary>
        private void AddCheckInContextualService()
        {
            var command = new Command(async () =>
            {
                // A second tap while another action holds the lock is ignored.
                if (!LockFab())
                {
                    return;
                }
                await Navigator.NavigateToSegmentCheckIn(Navigation, TripSegment);
                CloseFab();
            });

            ContextualServiceIcon contextualServiceIcon = ContextualServiceIcon.Create(
                "bt_toolsmenu_checkin.png",
                LocalizedStrings.CheckIn,
                command);

            AddContextualServiceToPage(contextualServiceIcon);
        }

        /// <summary>
        /// The icon is created only when the invoice cache holds a record for this locator.
        /// </summary>
        private void AddInvoiceContextualService(string pnrLocator)
        {
            // Case-insensitive match on PnrLocator; a null invoice cache gives false.
            var hasPastInvoice = Data.DataCache.Instance.Invoices?.Any(i => string.Equals(i.PnrLocator,
                pnrLocator, StringComparison.OrdinalIgnoreCase)) == true;

            var command = new Command(async () =>
            {
                if (!LockFab())
                {
                    return;
                }
                int tabIndex = Navigator.GetSelectedTabIndex(Navigation);
                await ViewModels.InvoicesPageViewModel.NavigateToInvoiceAsync(_navigation, pnrLocator, tabIndex);
                CloseFab();
            });

            // The label is InvoiceFormat filled with the locator, so trips with several locators
            // show one labelled icon each.
            if (hasPastInvoice)
            {
                string text = string.Format(LocalizedStrings.InvoiceFormat, pnrLocator);
                ContextualServiceIcon contextualServiceIcon = ContextualServiceIcon.Create(
                    "bt_toolsmenu_invoice.png",
                    text,
                    command);

                AddContextualServiceToPage(contextualServiceIcon);
            }
        }

        /// <summary>
        /// Cancellation is requested for the whole trip id, even when the menu was opened from a
        /// single segment.
        /// </summary>
        private void AddCancellationRequestService(string tripId)
        {
            var command = new Command(async () =>
            {
                // Close the menu immediately after tap
                CloseFab();

                // Cancellation requests are not identified by segments
                // Cancel the whole trip, not just one leg
                if (!await AlertAdapter.DisplayConfirmationAsync(
                        string.Format(LocalizedStrings.CancelTrip_ConfirmationFormat, tripId),
                        LocalizedStrings.Yes,
                        LocalizedStrings.No))
                {
                    return;
                }

                // The loading message stays up from the request until the result alert is shown.
                HeadsUpDisplay.Instance.ShowLoadingMessage();

                // Passes CancellationToken.None, so closing the menu or cancelling a segment load
                // does not stop this request.
                var success = await WebApi.Instance.RequestCancelTripAsync(tripId, CancellationToken.None);
                // The event is tracked whatever the request result.
                AnalyticsTracker.Instance.TrackEvent("trip_cancellation_requested");
                string alertText = success ? LocalizedStrings.CancelTrip_Success : LocalizedStrings.CancelTrip_Failure;

                HeadsUpDisplay.Instance.Hide();
                await AlertAdapter.DisplayAlertAsync(alertText);
            });

            ContextualServiceIcon contextualServiceIcon = ContextualServiceIcon.Create(
                "bt_toolsmenu_canceltrip.png",
                LocalizedStrings.CancelTrip,
                command);

            AddContextualServiceToPage(contextualServiceIcon);
        }

        /// <summary>
        /// Null icons from unmatched tool types are skipped here, so callers need not check.
        /// </summary>
        private void AddContextualServiceToPage(ContextualServiceIcon contextualServiceIcon)
        {
            if (contextualServiceIcon != null)
            {
                _contextualServices.Add(contextualServiceIcon);
            }
        }

        /// <summary>
        /// Cancels only once, then disposes and nulls the source, so later calls do nothing until a
        /// new source is set.
        /// </summary>
        private void CancelSegmentLoad()
        {
            if (LoadSegmentCts != null)
            {
                if (!LoadSegmentCts.IsCancellationRequested)
                {
                    LoadSegmentCts.Cancel();
                }
                LoadSegmentCts.Dispose();
                LoadSegmentCts = null;
            }
        }

        /// <summary>
        /// An empty URL from ShareHelper shows a service-unavailable alert; any exception is
        /// reported in the background instead of escaping to the tap handler.
        /// </summary>
        private static async Task OpenFlightAware(ISegment segment)
        {
            try
            {
                string flightAwareUrl = Helpers.ShareHelper.GetFlightAwareUrl(segment);
                if (!string.IsNullOrEmpty(flightAwareUrl))
                {
                    await Browser.OpenAsync(flightAwareUrl, Styles.BrowserLaunchStyle);
                }
                else
                {
                    await AlertAdapter.DisplayAlertAsync(LocalizedStrings.ServiceUnavailable);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
        }

        /// <summary>
        /// A null tool returns before the lock is taken, so nothing needs releasing.
        /// </summary>
        private async Task OpenAppAsync(Data.Models.Dto.BaseTool tool)
        {
            if (tool == null)
            {
                return;
            }

            if (!LockFab())
            {
                return;
            }

            try
            {
                await AppLauncher.LaunchAsync(_navigation, tool, shouldTrackAnalytics: true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
            finally
            {
                // In finally, so the overlay closes and the lock is released whether the launch
                // succeeds or throws.
                CloseFab();
            }
        }

        /// <summary>
        /// Same lock, launch and close steps as the BaseTool overload, but the launchable is built
        /// from the parts passed in.
        /// </summary>
        private async Task OpenAppAsync(string appUrl, string url, string appId, string javascript, string name)
        {
            if (!LockFab())
            {
                return;
            }

            try
            {
                var tool = new Data.Models.Launchable(name, appUrl, appId, url, javascript);

                await AppLauncher.LaunchAsync(_navigation, tool, shouldTrackAnalytics: true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
            finally
            {
                CloseFab();
            }
        }

        /// <summary>
        /// A tool with AppId, AppUrl and Url all non-blank is launched directly; otherwise an info
        /// page is built from the segment, the trip or the cached airport-map tools.
        /// </summary>
        private async Task GetAirportMapsTool(Data.Models.Dto.BaseTool tool, int pageReference)
        {
            if (tool == null)
            {
                return;
            }

            // This direct launch takes no busy lock and does not close the overlay itself.
            if (!string.IsNullOrWhiteSpace(tool.AppId) &&
                !string.IsNullOrWhiteSpace(tool.AppUrl) &&
                !string.IsNullOrWhiteSpace(tool.Url))
            {
                await AppLauncher.LaunchAsync(_navigation, tool, shouldTrackAnalytics: true);
                return;
            }

            var page = null as Page;

            // The segment is preferred over the trip; a trip is used only when it has a non-empty
            // PnrId.
            if (TripSegment != null)
            {
                page = new InfoToolsPage(
                    tool.LocalizedTitle,
                    pageReference,
                    null,
                    TripSegment);
            }
            else if (Trip != null && !string.IsNullOrEmpty(Trip.PnrId))
            {
                page = new InfoToolsPage(
                    tool.LocalizedTitle,
                    pageReference,
                    null,
                    Trip);
            }
            else
            {
                // With no usable context, the fallback is the tool list whose info tool is named
                // exactly "Airport Maps".
                var tools = await Data.DataLayer.Instance.GetTools();
                // A missing tool set, info list or matching entry leaves infoTools null, which
                // leads to the unavailable alert.
                var airportMaps = tools?.InfoTools?.FirstOrDefault(i => i.Name == "Airport Maps");
                var infoTools = airportMaps?.Tools?.ToArray();

                if (infoTools != null && infoTools.Length > 0)
                {
                    page = new InfoToolsPage(tool.LocalizedTitle, pageReference, infoTools);
                }
            }

            // Only the page path goes through OpenToolPageAsync, which takes the lock and closes
            // the overlay.
            if (page != null)
            {
                await OpenToolPageAsync(page);
            }
            else
            {
                await AlertAdapter.DisplayAlertAsync(
                    LocalizedStrings.ServiceUnavailable,
                    LocalizedStrings.Dismiss);
            }
        }

        /// <summary>
        /// The command passes both Trip and TripSegment to the share page; at most one of them was
        /// set by the branch that called this.
        /// </summary>
        private void AddShareContextualService(int pageReference)
        {
            var command = new Command(async (obj) =>
            {
                await OpenToolPageAsync(new ShareTripsPage(
                    LocalizedStrings.ShareMyTrips,
                    pageReference,
                    Trip,
                    TripSegment));
            });

            // When called from the segment branch TripSegment is set, so this test passes; from
            // the trip branch it needs at least one segment.
            if (Trip?.Segments?.Length > 0 || TripSegment != null)
            {
                ContextualServiceIcon contextualServiceIcon = ContextualServiceIcon.Create(
                    "bt_toolsmenu_sharetrip.png",
                    LocalizedStrings.ShareMyTrips,
                    command);

                AddContextualServiceToPage(contextualServiceIcon);
            }
        }

        /// <summary>
        /// The segment is captured when the icon is built, unlike the calendar and share commands,
        /// which read the properties at tap time.
        /// </summary>
        private void AddAlternateFlightsContextualService(ISegment segment, int pageReference)
        {
            var command = new Command(async (obj) =>
            {
                await OpenToolPageAsync(new AlternateFlightsPage(
                    LocalizedStrings.AlternateFlights,
                    pageReference,
                    segment));
            });

            ContextualServiceIcon contextualServiceIcon = ContextualServiceIcon.Create(
                "bt_toolsmenu_alternateflights.png",
                LocalizedStrings.AlternateFlights,
                command);

            AddContextualServiceToPage(contextualServiceIcon);
        }

        /// <summary>
        /// Lock, run, report any exception, then close; the close runs after the catch, so a
        /// failing action still releases the lock.
        /// </summary>
        private void SafelyPerformAction(Action action)
        {
            if (!LockFab())
            {
                return;
            }

            try
            {
                action?.Invoke();
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }

            CloseFab();
        }

        /// <summary>
        /// Async form of SafelyPerformAction: the overlay closes only after the awaited action
        /// completes or fails.
        /// </summary>
        private async Task SafelyPerformAsync(Func<Task> action)
        {
            if (!LockFab())
            {
                return;
            }

            try
            {
                if (action != null)
                {
                    await action();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }

            CloseFab();
        }

        /// <summary>
        /// A page push that throws is reported, and the overlay still closes and releases the lock.
        /// </summary>
        private async Task OpenToolPageAsync(Page page)
        {
            if (!LockFab())
            {
                return;
            }

            try
            {
                await Navigator.PushPageAsync(_navigation, page);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }

            CloseFab();
        }

        /// <summary>
        /// Check-and-set of the static busy flag; true means the caller now holds the lock and must
        /// reach CloseFab to release it.
        /// </summary>
        private bool LockFab()
        {
            if (IsBusyLock)
            {
                return false;
            }

            IsBusyLock = true;
            // Any pending segment load is cancelled as soon as an action starts.
            CancelSegmentLoad();
            return true;
        }

        /// <summary>
        /// Close handlers run before the control hides and the lock is cleared, so a handler still
        /// sees the lock as held.
        /// </summary>
        private void CloseFab()
        {
            Close?.Invoke(this, EventArgs.Empty);
            IsVisible = false;
            IsBusyLock = false;
        }

        /// <summary>
        /// Maps a tool's Icon string to an image, label and command; unrecognised strings return
        /// null and show no icon.
        /// </summary>
        private ContextualServiceIcon CreateContextualServiceIcon(Data.Models.Dto.BaseTool tool, int pageReference)
        {
            // Shared by the simple launch cases; other cases build their own commands.
            var openAppCommand = new Command(async (obj) => await OpenAppAsync(tool));

            switch (tool.Icon)
            {
                case "Currency_Converter":
                    return ContextualServiceIcon.Create(
                        "bt_toolsmenu_currencyconverter.png",
                        LocalizedStrings.CurrencyConverter,
                        openAppCommand);
                case "Uber":
                    return ContextualServiceIcon.Create(
                        "bt_toolsmenu_uber.png",
                        LocalizedStrings.Uber,
                        openAppCommand);
                case "ChromeRiver":
                    return ContextualServiceIcon.Create(
                        "bt_toolsmenu_chromeriver.png",
                        LocalizedStrings.ChromeRiver,
                        openAppCommand);
                case "ParkWhiz":
                    return ContextualServiceIcon.Create(
                        "bt_toolsmenu_parkwhiz.png",
                        LocalizedStrings.ParkWhiz,
                        openAppCommand);
                case "Lyft":
                    return ContextualServiceIcon.Create(
                        "bt_toolsmenu_lyft.png",
                        LocalizedStrings.Lyft,
                        openAppCommand);
                case "Wunderground":
                    return ContextualServiceIcon.Create(
                        "bt_toolsmenu_wunderground.png",
                        "Weather Underground",
                        openAppCommand);
                case "Local_Info":
                    return ContextualServiceIcon.Create(
                        "bt_toolsmenu_yelp.png",
                        LocalizedStrings.LocalInfo,
                        openAppCommand);
                // Culture notes and language phrases open in-app pages titled with the tool's
                // localized title.
                case "Foreign_Country_Notes":
                    var cultureCommand = new Command(async () =>
                        await OpenToolPageAsync(new CultureNotesPage(tool.LocalizedTitle, pageReference)));

                    return ContextualServiceIcon.Create(
                        "bt_toolsmenu_culturalnotes.png",
                        LocalizedStrings.CultureNotes,
                        cultureCommand);
                case "Language_Phrases":
                    var languageCommand = new Command(async () =>
                        await OpenToolPageAsync(new LanguagePhrasesPage(tool.LocalizedTitle, pageReference)));

                    return ContextualServiceIcon.Create(
                        "bt_toolsmenu_languagephrases.png",
                        LocalizedStrings.LanguagePhrases,
                        languageCommand);
                // Both icon keys use the same map image and the airport maps flow.
                case "Airport_Guides":
                case "Maps":
                    var airportMaps = new Command(async (obj) => await GetAirportMapsTool(tool, pageReference));

                    return ContextualServiceIcon.Create(
                        "bt_toolsmenu_map.png",
                        tool.LocalizedTitle,
                        airportMaps);
                // Launched through the string overload, with no JavaScript and a fixed display
                // name.
                case "HiltonHonors":
                    var launchCommand = new Command(async (obj) =>
                        await OpenAppAsync(tool.AppUrl, tool.Url, tool.AppId, null, "Hilton Honors"));

                    return ContextualServiceIcon.Create(
                        "bt_toolsmenu_hilton.png",
                        tool.LocalizedTitle,
                        launchCommand);
                // Book a trip, fuel locations and flight tracking go through SafelyPerformAction,
                // which locks before and closes after the call.
                case "Book_A_Trip":
                    var bookATrip = new Command(() => SafelyPerformAction(() => Navigator.NavigateToBookingTools(_navigation)));

                    return ContextualServiceIcon.Create(
                        "bt_toolsmenu_bookatrip.png",
                        LocalizedStrings.BookATrip,
                        bookATrip);
                case "FuelLocation":
                    var viewFuelLocations = new Command(() => SafelyPerformAction(async () =>
                        await ViewModels.CarRentalDetailPageViewModel.MapFuelLocations(_navigation, TripSegment)));

                    return ContextualServiceIcon.Create(
                        "bt_toolsmenu_fuel.png",
                        LocalizedStrings.FindFuel,
                        viewFuelLocations);
                case "FlightAware":
                    var flightTracker = new Command(() => SafelyPerformAction(async () =>
                        await OpenFlightAware(TripSegment)));

                    return ContextualServiceIcon.Create(
                        "bt_toolsmenu_flightaware.png",
                        LocalizedStrings.TrackMyFlight,
                        flightTracker);
                case "Company_Locations":
                    var viewLocations = new Command(async (obj) => await OpenToolPageAsync(
                        new LocationsPage(LocalizedStrings.CompanyLocations, pageReference)));

                    return ContextualServiceIcon.Create(
                        "bt_toolsmenu_office.png",
                        LocalizedStrings.CompanyLocations,
                        viewLocations);
                // Null here is dropped by AddContextualServiceToPage, so unknown tools are
                // silently left out.
                default:
                    return null;
            }
        }
    }
}

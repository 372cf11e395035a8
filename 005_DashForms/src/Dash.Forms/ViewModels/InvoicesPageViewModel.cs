/*
 * Backs the invoice list page. The parameterless constructor starts a background load with
 * DataSourceOptions.Default, while the array constructor only shows the invoices it is given. Each
 * refresh asks DataSyncManager to sync invoices, then reads them from DataCache.Instance.Invoices
 * and resets the Invoices collection on the main thread. The static helpers open the detail page
 * when one invoice matches a PNR locator, or a filtered list page when several do.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Forms.Views;
using Dash.Util;
using Xamarin.Forms;

namespace Dash.Forms.ViewModels
{
    public class InvoicesPageViewModel : BaseViewModel
    {
        private CancellationTokenSource _cts;
        private bool _isLoading;

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        /// <summary>
        /// Computed from Count and not raised by the collection itself, so it is announced by hand
        /// after each Reset.
        /// </summary>
        public bool ShowInvoices => Invoices.Count > 0;

        public Command RefreshInvoicesCommand { get; private set; }

        public ObservableRangeCollection<InvoiceSearchResult> Invoices { get; } =
            new ObservableRangeCollection<InvoiceSearchResult>();

        public InvoicesPageViewModel()
        {
            Initialize();
            Task.Run(async () => await RefreshInvoicesAsync(DataSourceOptions.Default));
        }

        public InvoicesPageViewModel(InvoiceSearchResult[] invoices)
        {
            Initialize();
            Invoices.Reset(invoices);
        }

        private void Initialize()
        {
            // The command goes to the parameterless overload, so a refresh the user starts always
            // forces an internet connection, unlike the initial load.
            RefreshInvoicesCommand = new Command(RefreshInvoicesAsync);
        }

        private void RefreshInvoicesAsync()
        {
            Task.Run(async () => await RefreshInvoicesAsync(DataSourceOptions.ForceInternetConnection));
        }

        internal async Task RefreshInvoicesAsync(DataSourceOptions dataSourceOptions)
        {
            // The previous token source is cancelled and disposed before a new one is made, so
            // only the newest refresh holds a live token.
            CancelToken(_cts);
            _cts = new CancellationTokenSource();
            var ct = _cts.Token;

            try
            {
                IsLoading = true;

                await DataSyncManager.Instance.GetInvoicesAsync(ct, dataSourceOptions);

                var invoices = DataCache.Instance.Invoices;

                // Refreshes run on a thread-pool thread through Task.Run, so the bound collection
                // and ShowInvoices are updated on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Invoices.Reset(invoices);
                    OnPropertyChanged(nameof(ShowInvoices));
                });
            }
            catch (Exception ex)
            {
                CancelToken(_cts);
                ExceptionHandler.Instance.SendInBackground(ex);
            }

            // Reached after success or failure, because the catch block handles every exception.
            IsLoading = false;
        }

        internal static async Task<bool> NavigateToInvoiceAsync(INavigation navigation, string pnrLocator,
                                                                int selectedIndex)
        {
            // The PNR locator is matched ignoring case. For example, "abc123" matches an invoice
            // with "ABC123". A null cache yields null, and so false.
            var selectedInvoices =
                DataCache.Instance.Invoices?
                         .Where(i => string.Equals(pnrLocator, i.PnrLocator, StringComparison.OrdinalIgnoreCase))
                         .ToArray();

            if (selectedInvoices?.Length > 0)
            {
                if (selectedInvoices.Length == 1)
                {
                    return await NavigateToInvoiceAsync(navigation, selectedInvoices[0], selectedIndex);
                }

                var page =
                    new InvoicesPage(Dash.Common.Localization.Resources.LocalizedStrings.Invoices,
                                     selectedInvoices, selectedIndex);

                // With several matches the list page is pushed, but the method still returns
                // false; only the single-invoice path returns the push result.
                await Navigator.PushPageAsync(navigation, page);
            }

            return false;
        }


        internal static async Task<bool> NavigateToInvoiceAsync(INavigation navigation,
                                                                InvoiceSearchResult invoice, int selectedIndex)
        {
            if (invoice == null)
            {
                return false;
            }

            Page page =
                new InvoiceDetailPage(invoice,
                                      Dash.Common.Localization.Resources.LocalizedStrings.InvoiceDetails, selectedIndex);

            return await Navigator.PushPageAsync(navigation, page);
        }

        /// <summary>
        /// The source is disposed but the field is not cleared; RefreshInvoicesAsync replaces it
        /// right after the call.
        /// </summary>
        private static void CancelToken(CancellationTokenSource cts)
        {
            if (cts != null)
            {
                cts.Cancel();
                cts.Dispose();
            }
        }
    }
}

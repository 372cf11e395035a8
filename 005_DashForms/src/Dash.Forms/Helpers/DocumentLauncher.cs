/*
 * Wraps the platform's document launcher, resolved through the dependency service, behind the same
 * IDocumentLauncher interface. Open and preview both return false when no platform launcher is
 * registered or the call throws. On an exception they also report it and show a generic error
 * alert, so callers only need to check the returned flag.
 */
using System;
using System.Threading.Tasks;
using Dash.Common.Localization.Resources;
using Dash.Forms.DependencyServices;
using Dash.Util;
using Xamarin.Forms;

namespace Dash.Forms.Helpers
{
    public class DocumentLauncher : IDocumentLauncher
    {
        private readonly IDocumentLauncher _documentLauncher;
        private static DocumentLauncher _instance;

        internal static DocumentLauncher Instance =>
            _instance ?? (_instance = new DocumentLauncher());

        /// <summary>
        /// The public path resolves the platform implementation. The other constructor takes the
        /// launcher directly and is reached only through this one.
        /// </summary>
        private DocumentLauncher() : this(DependencyService.Get<IDocumentLauncher>())
        {
        }

        private DocumentLauncher(IDocumentLauncher documentLauncher)
        {
            _documentLauncher = documentLauncher;
        }

        public async Task<bool> OpenDocumentAsync(string fileNameForDisplay, string filePath)
        {
            var openedDocument = false;
            try
            {
                if (_documentLauncher != null)
                {
                    // A null launcher leaves the result false without raising an error or an
                    // alert.
                    openedDocument = await _documentLauncher.OpenDocumentAsync(fileNameForDisplay, filePath);
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.Instance.SendInBackground(exception);
                // The alert is awaited, so the method returns false only after the alert call has
                // completed.
                await AlertAdapter.DisplayAlertAsync(LocalizedStrings.AnUnknownErrorOccurred, nameof(OpenDocumentAsync));
            }

            return openedDocument;
        }

        public async Task<bool> PreviewDocumentAsync(string fileNameForDisplay, string filePath)
        {
            var openedDocument = false;
            try
            {
                if (_documentLauncher != null)
                {
                    // The error handling is the same as OpenDocumentAsync, with only the platform
                    // method differing.
                    openedDocument = await _documentLauncher.PreviewDocumentAsync(fileNameForDisplay, filePath);
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.Instance.SendInBackground(exception);
                await AlertAdapter.DisplayAlertAsync(LocalizedStrings.AnUnknownErrorOccurred, nameof(PreviewDocumentAsync));
            }

            return openedDocument;
        }
    }
}

/*
 * Shows one invoice search result on a detail page and lets the user view, email or delete its PDF
 * stored on the device. The display properties fall back to the localized Unknown text when no
 * invoice was given. Viewing and emailing both get the bytes from GetInvoiceFileBytesAsync, which
 * reads the local copy if one exists or downloads it by Uid. WriteInvoiceFile then saves the bytes
 * under FileNameForDisplay and refreshes FileExists. Storage permission is only checked before
 * testing whether the file exists, but is requested before reading, downloading or deleting. When
 * access fails, a storage-access alert explains that the feature needs external storage.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dash.Common.Localization;
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Data.Models;
using Dash.Data.Models.Dto;
using Dash.Forms.Helpers;
using Dash.Util;
using Dash.Util.Helpers;
using Xamarin.Forms;
using Resources = Dash.Common.Localization.Resources;

namespace Dash.Forms.ViewModels
{
    public class InvoiceDetailViewModel : BaseViewModel
    {
        private readonly InvoiceSearchResult _invoice;
        private bool _fileExist;

        public string Title => _invoice?.Title ?? Resources.LocalizedStrings.Unknown;

        public string FormattedTravelDate
        {
            get
            {
                var formattedTravelDate = Resources.LocalizedStrings.Unknown;

                if (_invoice != null)
                    formattedTravelDate = _invoice.TravelDate.ToLongDateWithoutDayOfWeekString();

                return formattedTravelDate;
            }
        }

        public string FormattedEmailDate
        {
            get
            {
                var formattedEmailDate = Resources.LocalizedStrings.Unknown;

                if (_invoice != null)
                    formattedEmailDate = _invoice.EmailDate.ToLongDateWithoutDayOfWeekString();

                return formattedEmailDate;
            }
        }

        public string Name
        {
            get
            {
                var name = Resources.LocalizedStrings.Unknown;

                // Null names concatenate as empty strings, and Trim drops the space left over, so
                // a FirstName of null and a LastName of "Lee" gives "Lee" rather than " Lee".
                if (_invoice != null)
                    name = (_invoice.FirstName + " " + _invoice.LastName).Trim();

                return name;
            }
        }

        public string PnrLocator => _invoice?.PnrLocator ?? Resources.LocalizedStrings.Unknown;

        /// <summary>
        /// Raises a change notification through SetProperty so bindings can follow whether a local
        /// copy is on disk; it is re-read after each write and each delete.
        /// </summary>
        public bool FileExists
        {
            get => _fileExist;
            set => SetProperty(ref _fileExist, value);
        }

        public Command EmailInvoiceFileCommand { get; }

        public Command ViewInvoiceFileCommand { get; }

        public Command DeleteInvoiceFileCommand { get; }

        public InvoiceDetailViewModel(InvoiceSearchResult invoice)
        {
            _invoice = invoice;

            EmailInvoiceFileCommand = new Command(ExecuteEmailInvoiceFileAsync);
            ViewInvoiceFileCommand = new Command(ExecuteViewInvoiceFileAsync);
            DeleteInvoiceFileCommand = new Command(ExecuteDeleteInvoiceFile);
        }

        private async void ExecuteViewInvoiceFileAsync()
        {
            var invoiceFileBytes = await GetInvoiceFileBytesAsync();

            if (invoiceFileBytes != null)
            {
                // The bytes are written under the display name even when they came from the local
                // copy, so the document is always opened from the path FileStorageManager reports
                // for that name.
                var writeOperation =
                    await WriteInvoiceFile(_invoice.FileNameForDisplay, invoiceFileBytes);

                if (writeOperation.Success)
                {
                    var invoiceFilePath =
                        FileStorageManager.Instance.GetFilePath(_invoice.FileNameForDisplay);

                    var launched =
                        await DocumentLauncher.Instance.
                            OpenDocumentAsync(_invoice.FileNameForDisplay, invoiceFilePath);

                    // A false result from the launcher, such as when no app can open the file,
                    // gets a generic error alert with this method's name as the second argument.
                    if (!launched)
                    {
                        await AlertAdapter.DisplayAlertAsync(Resources.LocalizedStrings.AnUnknownErrorOccurred,
                                                             nameof(ExecuteViewInvoiceFileAsync));
                    }
                }
            }
            else
            {
                // Reached when GetInvoiceFileBytesAsync returned null, which happens when storage
                // permission is refused; a failed write on the branch above shows no alert.
                await DisplayStorageAccessError();
            }
        }

        private async void ExecuteEmailInvoiceFileAsync()
        {
            // Existence is checked first so that a copy already on disk is attached without
            // downloading it again.
            FileExists = await InvoiceFileExists();

            if (!FileExists)
            {
                var fileBytes = await GetInvoiceFileBytesAsync();

                var fileWriteOperation =
                    await WriteInvoiceFile(_invoice.FileNameForDisplay, fileBytes);

                // FileExists takes the Success flag of the write, which decides between composing
                // the email and showing the storage error below.
                FileExists = fileWriteOperation.Success;
            }

            if (FileExists)
            {
                var invoiceEmail = BuildInvoiceEmail();

                ShareHelper.Instance.ComposeEmail(invoiceEmail);
            }
            else
            {
                await DisplayStorageAccessError();
            }
        }

        /// <summary>
        /// The email carries only the PDF attachment, taken from the stored file path; recipients
        /// and subject are left for the user to fill in the mail composer.
        /// </summary>
        private Email BuildInvoiceEmail()
        {
            var invoiceFilePath = FileStorageManager.Instance.GetFilePath(_invoice.FileNameForDisplay);

            var email = new Email
            {
                Attachments = new[]
                {
                    new Email.Attachment(_invoice.FileNameForDisplay, invoiceFilePath, "application/pdf")
                }
            };

            return email;
        }

        private async void ExecuteDeleteInvoiceFile()
        {
            try
            {
                // If permission is refused, the command ends silently. After deleting, FileExists
                // is queried again instead of being set to false, so it reflects what is really on
                // disk.
                if (await FileStorageManager.Instance.ObtainStoragePermissionAsync())
                {
                    var invoiceExists = await InvoiceFileExists();

                    if (invoiceExists)
                    {
                        FileStorageManager.Instance.DeleteFile(_invoice.FileNameForDisplay);
                        FileExists = await InvoiceFileExists();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
        }

        /// <summary>
        /// This only checks permission without asking for it, so it reports false when access is
        /// not granted yet, as well as when there is no invoice or its file name is empty.
        /// </summary>
        private async Task<bool> InvoiceFileExists()
        {
            var fileExists = false;

            if (await FileStorageManager.Instance.CheckStoragePermissionAsync())
            {
                fileExists =
                    !string.IsNullOrEmpty(_invoice?.FileNameForDisplay) &&
                    FileStorageManager.Instance.FileExists(_invoice.FileNameForDisplay);
            }

            return fileExists;
        }

        /// <summary>
        /// Returns null when permission is refused. Otherwise it reads the local file, or downloads
        /// it behind the loading overlay with CancellationToken.None, so leaving the page does not
        /// stop the download.
        /// </summary>
        private async Task<byte[]> GetInvoiceFileBytesAsync()
        {
            byte[] fileBytes = null;

            if (await FileStorageManager.Instance.ObtainStoragePermissionAsync())
            {
                if (await InvoiceFileExists())
                {
                    fileBytes = FileStorageManager.Instance.GetFileAsBytes(_invoice.FileNameForDisplay);
                }
                else
                {
                    HeadsUpDisplay.Instance.ShowLoadingMessage();
                    fileBytes = await WebApi.Instance.GetInvoiceAsync(_invoice.Uid, CancellationToken.None);
                    HeadsUpDisplay.Instance.Hide();
                }
            }

            return fileBytes;
        }

        private async Task<FileOperation> WriteInvoiceFile(string fileName, byte[] fileBytes)
        {
            // The result is created before the write so that a FileOperation for this file name is
            // still returned when WriteFile throws and the exception is reported.
            var result = new FileOperation(FileOperation.Type.Write, fileName);
            try
            {
                result = FileStorageManager.Instance.WriteFile(fileName, fileBytes);
                FileExists = await InvoiceFileExists();
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }

            return result;
        }

        private static async Task DisplayStorageAccessError()
        {
            var message = string.Format(Resources.LocalizedStrings.ThisFeatureRequiresAccessFormat,
                                        Resources.LocalizedStrings.ExternalStorage);
            await AlertAdapter.DisplayAlertAsync(message);
        }
    }
}

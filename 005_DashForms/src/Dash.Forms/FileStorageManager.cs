using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Dash.Forms.Helpers;
using Dash.Util;
using Dash.Util.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Dash.Forms
{
    /// <summary>
    /// FileStorageManager is a singleton class for storing files into internal app storage on users
    /// device. It creates own directory and is stored there for all users.
    /// User has to call ObtainStoragePermissionAsync() method first in order to give correct
    /// permissions to app which are requered for that.
    /// </summary>
    public sealed class FileStorageManager : IDisposable
    {
        // Private read-only fields.
        private readonly IDevice _device;

        // Private fields.
        private CancellationTokenSource _cts;

        /// <summary>
        /// Created on first access of Instance, with the IDevice that DependencyService returns at
        /// that moment.
        /// </summary>
        private static FileStorageManager _instance;
        private bool _disposedValue;

        #region Singleton instance

        /// <summary>
        ///  Singleton intensiated object.
        /// </summary>
        public static FileStorageManager Instance
        {
            get
            {
                return _instance ?? (_instance = new FileStorageManager(DependencyService.Get<IDevice>()));
            }
        }
        #endregion

        #region Constructors
        private FileStorageManager(IDevice device)
        {
            this._device = device;
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Helper method which asks for permission from user to be able to
        /// write files onto device.
        /// </summary>
        /// <returns>true, if permission is obtained for writing files, false otherwise.</returns>
        internal async Task<bool> ObtainStoragePermissionAsync()
        {
            // Any permission request still running from this method or CheckStoragePermissionAsync
            // is cancelled here, because both share _cts.
            this.ResetCancellationTokenSource();
            var status = await PermissionsAdapter.ObtainPermissionStatusAsync<Permissions.StorageWrite>(_cts.Token);
            return (status == PermissionStatus.Granted);
        }

        /// <summary>
        /// Helper method which checks permission status.
        /// </summary>
        /// <returns>true, if permission is obtained for writing files, false otherwise.</returns>
        internal async Task<bool> CheckStoragePermissionAsync()
        {
            // Shares _cts with ObtainStoragePermissionAsync, so calling either one cancels a
            // request the other still has running.
            this.ResetCancellationTokenSource();
            var status = await PermissionsAdapter.ObtainPermissionStatusAsync<Permissions.StorageWrite>(_cts.Token);
            return (status == PermissionStatus.Granted);
        }

        private void ResetCancellationTokenSource()
        {
            if (this._cts != null)
            {
                // The token is cancelled before it is disposed, so a waiting call sees
                // cancellation rather than a disposed token.
                this._cts.Cancel();
                this._cts.Dispose();
            }

            this._cts = new CancellationTokenSource();
        }

        /// <summary>
        /// Checks if file exists on device.
        /// </summary>
        /// <param name="fileName">File to be checked.</param>
        /// <returns>True of file was found, false otherwise.</returns>
        internal bool FileExists(string fileName)
        {
            bool isExist = false;
            // A null or blank name answers false without touching the disk.
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                isExist = File.Exists(GetFilePath(fileName));
            }
            return isExist;
        }

        /// <summary>
        /// Gets file as byte array by file name.
        /// </summary>
        /// <param name="fileName">File to be obtained.</param>
        /// <returns>File type of byte array if file existed, null otherwise.</returns>
        internal byte[] GetFileAsBytes(string fileName)
        {
            byte[] data = null;
            // A blank name gives an empty path. File.Exists is false for that, so the method
            // returns null.
            var path = GetFilePath(fileName);
            if (File.Exists(path))
            {
                data = File.ReadAllBytes(path);
            }
            return data;
        }

        /// <summary>
        /// Writes given string to local storage device with given name.
        /// </summary>
        /// <param name="fileName">Name of file to be saved with extension.</param>
        /// <param name="fileContents">String contents of file to be saved.</param>
        /// <param name="overwrite">True if want to overwrite existing file, false otherwise.</param>
        public FileOperation WriteFile(string fileName, string fileContents, bool overwrite)
        {
            // This result is returned as is when the write throws, for example when CreateFilePath
            // rejects a blank name.
            FileOperation fileOperation = new FileOperation(FileOperation.Type.Write, fileName);
            try
            {
                fileOperation = this.WriteFile(fileName, overwrite, filePath =>
                {
                    File.WriteAllText(filePath, fileContents);
                });
            }
            catch (Exception ex)
            {
                HandleFileServiceException(ex);
            }

            return fileOperation;
        }

        /// <summary>
        /// Writes given bytes to local storage device with given name.
        /// </summary>
        /// <param name="fileName">Name of file to be saved with extension.</param>
        /// <param name="fileBytes">Byte contents of file to be saved.</param>
        /// <param name="overwrite">True if want to overwrite existing file, false otherwise.</param>
        public FileOperation WriteFile(string fileName, byte[] fileBytes, bool overwrite = true)
        {
            FileOperation fileOperation = new FileOperation(FileOperation.Type.Write, fileName);
            try
            {
                // Null bytes or a null or empty name skip the write and return the result above. A
                // whitespace-only name gets through here and fails in CreateFilePath.
                if (fileBytes != null && string.IsNullOrEmpty(fileName) == false)
                {
                    fileOperation = this.WriteFile(fileName, overwrite, filePath =>
                    {
                        File.WriteAllBytes(filePath, fileBytes);
                    });
                }
            }
            catch (Exception ex)
            {
                HandleFileServiceException(ex);
            }

            return fileOperation;
        }

        internal FileOperation DeleteFile(string fileName)
        {
            var filePath = this.GetFilePath(fileName);
            // The result reports whether a file was there to delete. A missing file or a blank
            // name gives false, not an exception.
            var fileExists = File.Exists(filePath);

            if (fileExists)
            {
                File.Delete(filePath);
            }

            return new FileOperation(FileOperation.Type.Delete, fileExists, "", filePath); ;
        }
        #endregion
        #region Private methods

        /// <summary>
        /// With overwrite, an existing file is deleted before the new content is written. If the
        /// write then fails, the old file is gone and the result is false. Without overwrite, an
        /// existing file is left untouched and the result still counts as success.
        /// </summary>
        private FileOperation WriteFile(string fileName, bool overwrite, Action<string> write)
        {
            bool success = false;
            var filePath = this.CreateFilePath(fileName);

            var fileExists = File.Exists(filePath);

            var shouldWrite = !fileExists || overwrite;
            if (overwrite && fileExists)
            {
                File.Delete(filePath);
            }

            if (shouldWrite)
            {
                try
                {
                    write?.Invoke(filePath);
                    success = true;
                }
                catch (Exception ex)
                {
                    // Failures in the write delegate are reported here without the "FileStorage"
                    // tag and never reach the caller's catch.
                    ExceptionHandler.Instance.SendInBackground(ex);
                }
            }

            // Success means either the content was written, or a file was already there and
            // overwrite was false.
            bool writeSuccess = 
                     (success 
                      || 
                     (fileExists && !overwrite));
            return new FileOperation(FileOperation.Type.Write, writeSuccess, fileName, filePath);
        }

        internal string GetFilePath(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return string.Empty;
            }

            // This is the same folder CreateFilePath uses, but it is not created here, so reads
            // work only after some write has created it.
            return Path.Combine(Path.Combine(this._device.StorageDirectoryBasePath, App.AppSettings.FileStorage.FolderName), fileName);
        }

        private string CreateFilePath(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException("fileName");
            }

            var subDir = Path.Combine(this._device.StorageDirectoryBasePath, App.AppSettings.FileStorage.FolderName);

            // Has no effect when the folder already exists.
            Directory.CreateDirectory(subDir);

            return Path.Combine(subDir, fileName);
        }

        private static void HandleFileServiceException(Exception ex)
        {
            ExceptionHandler.Instance.SendInBackground(ex, new List<string> { "FileStorage" });
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Only _cts is released. A second Dispose does nothing, and there is no finalizer, so
        /// disposing is always true.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this._disposedValue)
            {
                if (disposing)
                {
                    if (this._cts != null)
                    {
                        this._cts.Dispose();
                        this._cts = null;
                    }
                }

                this._disposedValue = true;
            }
        }

        /// <summary>
        /// This code added to correctly implement the disposable pattern.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
    }
}

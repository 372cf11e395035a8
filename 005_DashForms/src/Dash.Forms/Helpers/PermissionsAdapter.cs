/*
 * Serialises permission status checks through one shared semaphore with a five-second wait and
 * reports failures through the exception handler instead of throwing. CheckPermissionStatusAsync
 * only reads the status. ObtainPermissionStatusAsync reads the status and, if it is not Granted,
 * releases the semaphore and then requests the permission. Every failure or cancellation yields
 * the enum's default value.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dash.Util;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace Dash.Forms.Helpers
{
    public static class PermissionsAdapter
    {
        private const int MAX_CONCURRENT_THREADS = 1;
        private const double TIMEOUT_IN_MS = 5000;

        /// <summary>
        /// Initial and maximum count are both one, so at most one caller runs a status check at a
        /// time.
        /// </summary>
        private static readonly SemaphoreSlim _semaphore =
            new SemaphoreSlim(MAX_CONCURRENT_THREADS, MAX_CONCURRENT_THREADS);

        public static async Task<PermissionStatus> CheckPermissionStatusAsync<TPermission>(
            CancellationToken cancellationToken = new CancellationToken())
            where TPermission : BasePermission, new()
        {
            var returnValue = default(PermissionStatus);

            try
            {
                // A cancelled token throws OperationCanceledException here; the catch reports it
                // and the method returns the default status.
                await _semaphore.WaitAsync(TimeSpan.FromMilliseconds(TIMEOUT_IN_MS), cancellationToken);
                if (!cancellationToken.IsCancellationRequested)
                {
                    returnValue = await Permissions.CheckStatusAsync<TPermission>();
                }
            }
            catch (Exception ex)
            {
                HandlePermissionsException<TPermission>(ex);
            }
            finally
            {
                // Runs even when the wait never acquired a slot; the helper swallows the resulting
                // SemaphoreFullException.
                SafelyReleaseSemaphore(_semaphore);
            }

            return returnValue;
        }

        /// <summary>
        /// Checks first and requests only when the result is anything other than Granted. For
        /// example, Denied leads to a request, and the request's answer is returned.
        /// </summary>
        public static async Task<PermissionStatus> ObtainPermissionStatusAsync<TPermission>(
            CancellationToken cancellationToken = new CancellationToken())
            where TPermission : BasePermission, new()
        {
            var returnValue = default(PermissionStatus);

            try
            {
                await _semaphore.WaitAsync(TimeSpan.FromMilliseconds(TIMEOUT_IN_MS), cancellationToken);
                if (!cancellationToken.IsCancellationRequested)
                {
                    returnValue = await Permissions.CheckStatusAsync<TPermission>();

                    // Released before the request, so the request runs outside the semaphore; the
                    // release in finally then falls through to the helper's SemaphoreFullException
                    // handling.
                    SafelyReleaseSemaphore(_semaphore);

                    if (returnValue != PermissionStatus.Granted)
                    {
                        returnValue = await RequestPermissionAsync<TPermission>();
                    }
                }
            }
            catch (Exception ex)
            {
                HandlePermissionsException<TPermission>(ex);
            }
            finally
            {
                SafelyReleaseSemaphore(_semaphore);
            }

            return returnValue;
        }

        /// <summary>
        /// Errors are reported rather than rethrown, so a failed request gives the default status.
        /// </summary>
        private static async Task<PermissionStatus> RequestPermissionAsync<TPermission>()
            where TPermission : BasePermission, new()
        {
            try
            {
                return await Permissions.RequestAsync<TPermission>();
            }
            catch (Exception ex)
            {
                HandlePermissionsException<TPermission>(ex);
            }

            return default;
        }

        /// <summary>
        /// A release while the count already sits at its maximum of one throws
        /// SemaphoreFullException, which is ignored here.
        /// </summary>
        private static void SafelyReleaseSemaphore(SemaphoreSlim semaphore)
        {
            if (semaphore == null)
            {
                return;
            }

            try
            {
                semaphore.Release();
            }
            catch (SemaphoreFullException)
            {
            }
        }

        private static void HandlePermissionsException<TPermission>(Exception ex)
        {
            var breadcrumbs = new List<string> {"Permissions"};
            Type permissionType = typeof(TPermission);

            // Tags the exception with the permission class's short type name before it is sent
            // with the "Permissions" breadcrumb.
            ex.Data.Add("Permission", permissionType.Name);

            ExceptionHandler.Instance.SendInBackground(ex, breadcrumbs);
        }
    }
}

// Stand-in for Xamarin.Essentials.Permissions: the phone's runtime permissions. A request is answered by
// PhoneState.GrantPermissions (the user's choice) and a grant is remembered in the app's data folder.
using System.Threading.Tasks;
using Phone;

namespace Xamarin.Essentials
{
    public static class Permissions
    {
        static readonly PhoneFile granted = new PhoneFile("Permissions.json");

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>()
            where TPermission : BasePermission, new() =>
            new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>()
            where TPermission : BasePermission, new() =>
            new TPermission().RequestAsync();

        public abstract class BasePermission
        {
            string Name => GetType().Name;

            public virtual Task<PermissionStatus> CheckStatusAsync()
            {
                var isGranted = PhoneState.GrantPermissions && granted.TryGet(Name, out var value) && value == "granted";
                return Task.FromResult(isGranted ? PermissionStatus.Granted : PermissionStatus.Denied);
            }

            public virtual Task<PermissionStatus> RequestAsync()
            {
                var answer = PhoneState.GrantPermissions ? PermissionStatus.Granted : PermissionStatus.Denied;
                if (answer == PermissionStatus.Granted)
                    granted.Set(Name, "granted");
                else
                    granted.Remove(Name);
                PhoneScreen.Show("permission", $"{Name}: {answer}");
                // The answer comes back later on the main thread, after the work running there now, as Android hands
                // the system's permission dialog's answer to the activity.
                var answered = new TaskCompletionSource<PermissionStatus>(TaskCreationOptions.RunContinuationsAsynchronously);
                MainQueue.Post(() => answered.SetResult(answer));
                return answered.Task;
            }
        }

        public class CalendarRead : BasePermission { }

        public class CalendarWrite : BasePermission { }

        public class ContactsRead : BasePermission { }

        public class LocationWhenInUse : BasePermission { }

        public class StorageWrite : BasePermission { }
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted,
    }
}

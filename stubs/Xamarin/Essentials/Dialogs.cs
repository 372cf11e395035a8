// Stand-in link (Phone namespace): the dialogs the app opens (Xamarin.Forms DisplayAlert/DisplayActionSheet)
// wait here until the phone's user, played by stubs/AndroidHost or a test, answers them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Phone
{
    public sealed class PhoneDialog
    {
        readonly TaskCompletionSource<string> answer =
            new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);

        internal PhoneDialog(string kind, string title, string message, IEnumerable<string> buttons)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = buttons.Where(b => !string.IsNullOrEmpty(b)).ToArray();
        }

        // "alert" or "actionsheet".
        public string Kind { get; }

        public string Title { get; }

        public string Message { get; }

        // The buttons as the phone shows them (alert: accept then cancel; action sheet: destruction, buttons, cancel).
        public IReadOnlyList<string> Buttons { get; }

        // The button pressed; null when dismissed with Back.
        public Task<string> Answered => answer.Task;

        internal void Complete(string button) => answer.TrySetResult(button);
    }

    public static class Dialogs
    {
        static readonly List<PhoneDialog> open = new List<PhoneDialog>();

        // The dialog on top (the last opened that is unanswered), or null.
        public static PhoneDialog Pending
        {
            get { lock (open) return open.LastOrDefault(); }
        }

        public static IReadOnlyList<PhoneDialog> Open
        {
            get { lock (open) return open.ToArray(); }
        }

        // Opens a dialog; the task ends with the button pressed (null for Back).
        public static Task<string> Show(string kind, string title, string message, IEnumerable<string> buttons)
        {
            var dialog = new PhoneDialog(kind, title, message, buttons ?? Array.Empty<string>());
            lock (open) open.Add(dialog);
            return dialog.Answered;
        }

        // Presses a button of the pending dialog (matched ignoring case); null presses Back.
        // Returns false when no dialog is open or it has no such button.
        public static bool Answer(string button)
        {
            PhoneDialog dialog;
            lock (open)
            {
                dialog = open.LastOrDefault();
                if (dialog == null)
                    return false;
                if (button != null)
                {
                    var match = dialog.Buttons.FirstOrDefault(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase));
                    if (match == null)
                        return false;
                    button = match;
                }
                open.Remove(dialog);
            }
            dialog.Complete(button);
            return true;
        }

        // Forgets every open dialog, answering each with Back (a new app run).
        public static void Clear()
        {
            PhoneDialog[] all;
            lock (open)
            {
                all = open.ToArray();
                open.Clear();
            }
            foreach (var dialog in all)
                dialog.Complete(null);
        }
    }
}

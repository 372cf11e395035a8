/*
 * Base for routing effects whose settings announce their changes through INotifyPropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Dash.Util;
using Xamarin.Forms;

namespace Dash.Forms.Effects
{
    public abstract class ObservableRoutingEffect: RoutingEffect, INotifyPropertyChanged
    {
        protected ObservableRoutingEffect(string effectId) : base(effectId)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged = (a, b) => { };

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            try
            {
                // A throwing handler is reported and swallowed, so the setter never fails, but
                // handlers after it are not called.
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
        }

        protected void SetProperty<T>(ref T property, T value, [CallerMemberName] string propertyName = "")
        {
            // A stored null always counts as a change, so setting null over null still raises
            // PropertyChanged.
            if (property == null || !property.Equals(value)) {
                // Set new value and notify UI
                property = value;
                OnPropertyChanged(propertyName);
            }
        }
    }
}

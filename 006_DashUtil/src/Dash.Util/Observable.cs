using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Dash.Util
{
    /// <summary>
    /// Observable.
    /// </summary>
    public abstract class Observable : INotifyPropertyChanged
    {
        /// <summary>
        /// Raises the property changed event.
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        protected void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            try
            {
                // PropertyChanged starts with an empty handler and is never null, so no null check
                // is needed.
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            catch (Exception e)
            {
                // A failing subscriber is reported instead of rethrown, so the setter that raised
                // the event still returns normally.
                ExceptionHandler.Instance.SendInBackground(e);
            }
        }

        /// <summary>
        /// Sets the property.
        /// </summary>
        /// <typeparam name="T">Property generic type.</typeparam>
        /// <param name="property">Property reference.</param>
        /// <param name="value">Property new value.</param>
        /// <param name="propertyName">Property name.</param>
        protected void SetProperty<T>(ref T property, T value, [CallerMemberName] string propertyName = "")
        {
            // A null current value always raises, even when the new value is also null.
            if (property != null && property.Equals(value))
            {
                return;
            }

            // The field is assigned before notifying, so handlers read the new value.
            property = value;
            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Occurs when property changed.
        /// </summary>
#pragma warning disable CS0067
        public event PropertyChangedEventHandler PropertyChanged = (sender, e) => { };
#pragma warning restore CS0067
    }
}

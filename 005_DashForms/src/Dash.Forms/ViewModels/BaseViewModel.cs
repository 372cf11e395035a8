/*
 * Base class for the view models. It supplies INotifyPropertyChanged with a handler that starts as
 * an empty delegate, so raising the event never meets null, and a SetProperty helper that assigns
 * and notifies only on change. It also holds an IsBusy flag that only subclasses can set and that
 * SQLite and JSON serialization skip.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Dash.Util;
using Newtonsoft.Json;
using SQLite;

namespace Dash.Forms.ViewModels
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// event handler which can later be assigned.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (a, b) => { };

        private bool _isBusy;

        /// <summary>
        /// a boolean which will be binded in the .xaml
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public bool IsBusy
        {
            get => _isBusy;
            protected set { SetProperty(ref _isBusy, value); }
        }


        /// <summary>
        /// An exception from any subscriber is caught and sent to ExceptionHandler, so it does not
        /// reach the setter that raised the change.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            try
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
        }

        /// <summary>
        /// Compares with Equals on the current value; when the current value is null it always
        /// assigns and notifies, even if the new value is also null.
        /// </summary>
        protected void SetProperty<T>(ref T property, T value, [CallerMemberName] string propertyName = "")
        {
            if (property == null || !property.Equals(value))
            {
                property = value;
                OnPropertyChanged(propertyName);
            }
        }
    }
}

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Renravel.Common.Configuration
{
    /// <summary>
    /// Editable endpoint setting that keeps the installed value beside the value entered in the UI,
    /// so a caller can compare the two to see whether the setting was changed.
    /// </summary>
    public class ServiceEndpointSetting : ICloneable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Gets or sets the name.
        /// </summary>
        /// <value>
        ///     The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        ///     Gets or sets value the setting was installed with.
        /// </summary>
        /// <value>
        ///     The value the setting was installed with.
        /// </value>
        public string OriginalValue { get; set; }

        /// <summary>
        ///     Gets or sets the new value, as entered within the UI.
        /// </summary>
        /// <value>
        ///     The new value.
        /// </value>
        public string NewValue { get; set; }

        /// <summary>
        ///     Creates a new object that is a copy of the current instance.
        ///     All event handlers in the clone will be set to null;
        /// </summary>
        /// <returns>
        ///     A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            // MemberwiseClone is shallow, but every field here is a string, so the clone shares no
            // mutable state with this instance.
            ServiceEndpointSetting clone = (ServiceEndpointSetting) MemberwiseClone();
            // Without this the clone would keep the original's subscribers, and a change raised on
            // the copy would reach listeners bound to the original.
            clone.PropertyChanged = null;
            return clone;
        }

        /// <summary>
        ///     Notification if property has changed
        /// </summary>
        /// <param name="propertyName">
        ///     Name of the property that has changed
        /// </param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means an unsubscribe on another thread between
            // the null check and the call cannot leave a null to be invoked.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

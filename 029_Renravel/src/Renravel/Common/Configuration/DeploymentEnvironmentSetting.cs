using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Renravel.Common.Configuration
{
    /// <summary>
    /// Named environment setting holding one string value, copyable for editing without disturbing
    /// the original.
    /// </summary>
    public class DeploymentEnvironmentSetting : ICloneable, INotifyPropertyChanged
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
        ///     Gets or sets the value.
        /// </summary>
        /// <value>
        ///     The value.
        /// </value>
        public string Value { get; set; }

        /// <summary>
        ///     Creates a new object that is a copy of the current instance.
        ///     All event handlers in the clone will be set to null;
        /// </summary>
        /// <returns>
        ///     A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            // A shallow copy is enough here because Name and Value are strings.
            DeploymentEnvironmentSetting clone = (DeploymentEnvironmentSetting) MemberwiseClone();
            // Clearing the event keeps the original's subscribers from hearing changes made to the
            // copy.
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
            // The local copy guards against the last handler being removed between the check and
            // the invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

/*
 * Holds descriptive metadata for a REST API, such as title, version, terms of service, contact and
 * license, and can copy itself without carrying over change subscribers.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Renravel.Common.Configuration
{
    public class RestInformationSettings : ICloneable, INotifyPropertyChanged
    {
        public string Description { get; set; }

        public string Version { get; set; }

        public string TermsOfService { get; set; }

        public string Title { get; set; }

        public string ContactName { get; set; }

        public string ContactUrl { get; set; }

        public string ContactEmail { get; set; }

        public string LicenseUrl { get; set; }

        public string LicenseName { get; set; }

        public object Clone()
        {
            // MemberwiseClone also copies the event's delegate, so the copy would notify the
            // original's subscribers until it is cleared.
            var clone = (RestInformationSettings) MemberwiseClone();
            clone.PropertyChanged = null;
            return clone;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no handler attached, the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

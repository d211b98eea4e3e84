using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;

namespace MiriRa.Configuration
{
	/// <summary>
	/// Entries are added with "location" elements and keyed by Name, so a later entry with the same
	/// name replaces or clashes with an earlier one instead of adding a second location.
	/// </summary>
	[ConfigurationCollection(typeof(LocationConfigurationElement), AddItemName = "location")]
    public class LocationConfigurationElementCollection : ConfigurationElementCollection 
    {
        #region fields

        private List<LocationConfigurationElement> locationConfigurationElements;
		
        #endregion fields
		
        #region properties

        /// <summary>
        /// The map type supports add, remove and clear elements, which lets a more specific
        /// configuration file adjust locations inherited from a parent one.
        /// </summary>
        public override ConfigurationElementCollectionType CollectionType {
            [DebuggerStepThrough]
            get => ConfigurationElementCollectionType.AddRemoveClearMap;
        }

		/// <summary>
        /// Gets the location configuration elements held by this collection.
        /// </summary>
        public IEnumerable<LocationConfigurationElement> LocationConfigurationElements {
            [DebuggerStepThrough]
            get {
                // A fresh list is built on every read, so callers get a snapshot in configuration
                // order and changing it does not affect the collection.
                locationConfigurationElements = new List<LocationConfigurationElement>();

                foreach (LocationConfigurationElement element in this) {
                    locationConfigurationElements.Add(element);
                }

                return locationConfigurationElements;
            }
        }

        #endregion properties

        /// <summary>
        /// When overridden in a derived class, creates a new <see cref="T:System.Configuration.ConfigurationElement"/>.
        /// </summary>
        /// <returns>A new <see cref="T:System.Configuration.ConfigurationElement"/>.</returns>
		[DebuggerStepThrough]
        protected override ConfigurationElement CreateNewElement() {
            return new LocationConfigurationElement();
        }

        /// <summary>
        /// Gets the element key for a specified a configuration element when overridden in a derived class.
        /// </summary>
        /// <param name="element">The <see cref="T:System.Configuration.ConfigurationElement"/> to return the key for.</param>
        /// <returns>
        /// An <see cref="T:System.Object"/> that acts as the key for the specified <see cref="T:System.Configuration.ConfigurationElement"/>.
        /// </returns>
		[DebuggerStepThrough]
		protected override object GetElementKey(ConfigurationElement element) {
		    // Name is the unique key; two entries differing only in other attributes count as the
		    // same location.
		    return ((LocationConfigurationElement)element).Name;
		}
    }


}

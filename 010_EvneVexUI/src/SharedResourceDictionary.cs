using System;
using System.Collections.Generic;
using System.Windows;

namespace EvneVex.UI
{
    /// <summary>
    /// Each source is parsed once per process; later instances with the same Source merge the
    /// cached dictionary instead of loading the XAML again.
    /// </summary>
    public class SharedResourceDictionary : ResourceDictionary
    {
        static SharedResourceDictionary()
        {
            SharedDictionaries = new Dictionary<Uri, ResourceDictionary>();
        }

        // Static cache of loaded dictionaries
        private static Dictionary<Uri, ResourceDictionary> SharedDictionaries { get; }

        // Gets or sets the source (uri)
        private Uri SourceUri { get; set; }

        public new Uri Source
        {
            get { return SourceUri; }
            set
            {
                SourceUri = value;

                if (!SharedDictionaries.ContainsKey(value))
                {
                    // Loading can create nested dictionaries with this same source that register
                    // themselves first, hence the second check before adding.
                    base.Source = value;

                    if (!SharedDictionaries.ContainsKey(value))
                    {
                        SharedDictionaries.Add(value, this);
                    }
                }
                else
                {
                    // The cached instance is shared by reference. A null value throws
                    // ArgumentNullException on the ContainsKey above.
                    this.MergedDictionaries.Add(SharedDictionaries[value]);
                }
            }
        }

        /// <summary>
        /// Removes a cached shared resource dictionary by setting the Source of 
        /// a SharedResourceDictionary to the same as the cached shared resource dictionary.
        /// </summary>
        /// <param name="source">URI to the resource dictionary you want to remove.</param>
        /// <returns></returns>
        public static bool TryRemove(Uri source)
        {
            bool result = SharedDictionaries.TryGetValue(source, out _);
            if (result)
            {
                SharedDictionaries.Remove(source);
            }
            return result;
        }
    }
}

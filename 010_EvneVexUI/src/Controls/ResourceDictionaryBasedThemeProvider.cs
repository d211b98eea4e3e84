using System;
using System.Collections.Generic;
using System.Windows;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Base class to bind theme-specific resource dictionaries to the Theming Service.
    /// </summary>
    /// <remarks>
    /// Derived classes are responsible for providing a way to enumerate the available themes,
    /// finding the URI of the themed resource dictionaries for a given theme, and handling theme changes.
    /// </remarks>
    public abstract class ResourceDictionaryBasedThemeProvider : IThemeProvider
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceDictionaryBasedThemeProvider"/> class on a target dictionary.
        /// </summary>
        /// <param name="targetResources">The <see cref="ResourceDictionary"/> into which themed resources will be merged.</param>
        protected ResourceDictionaryBasedThemeProvider(ResourceDictionary targetResources)
        {
            // The provider edits targetResources' MergedDictionaries, but only the entries it
            // added itself.
            this.TargetResources = targetResources;
            this.ThemedResources = new List<ResourceDictionary>();
        }
        #endregion

        private ResourceDictionary TargetResources { get; }

        private List<ResourceDictionary> ThemedResources { get; }

        #region IThemeProvider Members

        /// <summary>
        /// Event raised when the current theme is changed.
        /// </summary>
        public event EventHandler ThemeChanged;

        /// <summary>
        /// Marks a resource dictionary as an active theme.
        /// </summary>
        protected void AddThemedResourceDictionary(ResourceDictionary resources)
        {
            // Tracked separately so unloading removes only this provider's dictionaries and leaves
            // other merged entries alone.
            this.ThemedResources.Add(resources);
            this.TargetResources.MergedDictionaries.Add(resources);
        }

        /// <summary>
        /// Marks a resource dictionary as no longer active theme, and removes its resources from the target dictionary.
        /// </summary>
        protected void RemoveThemedResourceDictionary(ResourceDictionary resources)
        {
            this.ThemedResources.Remove(resources);
            this.TargetResources.MergedDictionaries.Remove(resources);
        }

        /// <inheritdoc/>
        public virtual void LoadThemedResources()
        {
            // The previous theme is unloaded first so its dictionaries do not stay merged. Later
            // merged dictionaries win lookups in WPF, so the URI order decides which value a
            // duplicate key resolves to.
            UnloadThemedResources();

            foreach (var uri in GetSourceUrisForCurrentTheme())
            {
                SharedResourceDictionary.TryRemove(uri);
                AddThemedResourceDictionary(
                    new SharedResourceDictionary { Source = uri });
            }
        }

        /// <inheritdoc/>
        public virtual void UnloadThemedResources()
        {
            foreach (var dictionary in this.ThemedResources)
            {
                // Clear resources stored in the dictionary.
                dictionary.Clear();
                this.TargetResources.MergedDictionaries.Remove(dictionary);
            }
            // Emptied after the loop, because removing from the list inside the foreach would
            // throw.
            this.ThemedResources.Clear();
        }

        /// <summary>
        /// Fires <see cref="ThemeChanged"/> and loads the newly selected theme.
        /// </summary>
        /// <remarks>This method should be called by the subclass if the theme selection is changed.</remarks>
        protected void OnThemeChanged()
        {
            // Resources are swapped before the event, so handlers already see the new theme.
            LoadThemedResources();

            this.ThemeChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        /// <summary>
        /// When overridden in derived implementation, returns an enumerator of URIs that specify the resources defined by the current theme.
        /// </summary>
        protected abstract System.Collections.Generic.IEnumerable<System.Uri> GetSourceUrisForCurrentTheme();

        /// <inheritdoc/>
        public virtual void OnTargetReloaded()
        {
        }

        /// <inheritdoc/>
        public virtual void OnTargetUnloaded()
        {
        }

    }
}

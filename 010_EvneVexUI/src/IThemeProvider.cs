/*
 * Contract for a theme source: a change notification plus calls to load and unload resources and
 * to react when the target reloads or unloads.
 */
using System;

namespace EvneVex.UI
{
    public interface IThemeProvider
    {
        event EventHandler ThemeChanged;

        void LoadThemedResources();

        void UnloadThemedResources();

        void OnTargetReloaded();

        void OnTargetUnloaded();
    }
}

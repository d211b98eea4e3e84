/*
 * Exposes pack URIs for this assembly's style dictionaries and icon folder. Each one is built once
 * by CreateUri from a path relative to the versioned assembly prefix.
 */
using System;
using EvneVex.Utility;

namespace EvneVex.UI
{
    public class EvneVexPackUris : VersionedPackUri<EvneVexPackUris>
    {
        public static Uri Controls { get; } = CreateUri("component/Resources/Styles/EvneVex.UI.Controls.xaml");

        public static Uri LegacyControls { get; } = CreateUri("component/Resources/Styles/EvneVex.UI.Controls.Legacy.xaml");

        public static Uri ImplicitControls { get; } = CreateUri("component/Resources/Styles/EvneVex.UI.Controls.Implicit.xaml");

        public static Uri ThemeResources { get; } = CreateUri("component/Resources/Styles/EvneVex.UI.ThemeResources.xaml");

        public static Uri Icons { get; } = CreateUri("component/Resources/Icons/");
    }
}

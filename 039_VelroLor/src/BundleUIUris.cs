using System;

namespace VelroLor
{
    /// <summary>
    /// Links opened from the progress page panels. The product's web addresses are not part of
    /// the source, so each opens a blank page until they are filled in.
    /// </summary>
    internal static class BundleUIUris
    {
        public static Uri VelroLor { get; } = new Uri("about:blank");
        public static Uri RenravelSampleProjects { get; } = new Uri("about:blank");
        public static Uri GoatSoda { get; } = new Uri("about:blank");
        public static Uri RenravelYouTube { get; } = new Uri("about:blank");
    }
}

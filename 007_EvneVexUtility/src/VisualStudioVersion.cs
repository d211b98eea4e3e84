namespace EvneVex.Utility
{
    /// <summary>These are all the versions of Visual Studio supported by WiX.</summary>
    public enum VisualStudioVersion
    {
        /// <summary>Unknown version.</summary>
        Unknown,
        /// <summary>Visual Studio 2010</summary>
        VS100,
        /// <summary>Visual Studio 2012</summary>
        VS110,
        /// <summary>Visual Studio 2013</summary>
        VS120,
        /// <summary>Visual Studio 2015</summary>
        VS140,
        /// <summary>Visual Studio 2017</summary>
        VS150,

        /// <summary>Visual Studio 2019</summary>
        VS160
    }
}

/*
 * Holds one build version string as a compile-time constant named PropertyChanged.
 */
using System;

namespace Renravel.Versioning
{
    internal class BuildVersion
    {
        internal const String PropertyChanged = "3.2.8.0";
    }
}

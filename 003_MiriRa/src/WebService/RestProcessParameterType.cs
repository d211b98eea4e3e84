/*
 * Bit flags that tag a REST process parameter by direction and location.
 */
using System;

namespace MiriRa.WebService
{
    /// <summary>
    /// Each value is a distinct power of two, so roles can be combined: Input | Query gives 33.
    /// </summary>
    [Flags]
    public enum RestProcessParameterType
    {
        Unknown = 0,
        Input = 1,

        Output = 2,
        Content = 4,

        Form = 8,
        Path = 16,
        Query = 32,

        Header = 64
    }
}

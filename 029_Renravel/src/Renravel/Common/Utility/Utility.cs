/*
 * ColorType values are powers of two, so kinds combine, e.g. Hexadecimal|AlphaChannel = 9;
 * RestSecurityType runs 0, 1, 2, then Oauth = 4.
 */
namespace Renravel.Common.Utility
{
    [System.Flags]
    public enum ColorType
    {
        Unknown = 0,
        Hexadecimal = 1,
        NamedColor = 2,
        RgbModel = 4,
        AlphaChannel = 8,
    }
}

namespace Renravel.Common.Utility.ExternalBehavior.RestService
{
    public enum RestSecurityType
    {
        Unknown,
        Basic,
        ApiKey,
        Oauth = 4
    }
}

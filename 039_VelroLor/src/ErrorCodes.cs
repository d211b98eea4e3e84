/*
 * Holds Windows error codes as Int32 constants; for example, 0x643 is 1603.
 */
using System;

namespace VelroLor
{
    public static class ErrorCodes
    {
        public const Int32 ERROR_INVALID_PARAMETER = 0x00000057;
        public const Int32 ERROR_INSTALL_FAILURE = 0x00000643;
        public const Int32 ERROR_PRODUCT_VERSION = 0x00000666;
    }
}

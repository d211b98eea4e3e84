/*
 * Win32 and installer result codes used by the framework, with helpers that treat zero alone as
 * success.
 */
namespace EvneVex.BundleApplicationFramework
{
    static class Errors
    {
        public const int ERROR_SUCCESS = 0;
        public const int S_OK = 0;
        /// <summary>
        /// Same value as ERROR_INSTALL_FAILURE.
        /// </summary>
        public const int ERROR_UNEXPECTED = 1603;
        public const int ERROR_INSTALL_USEREXIT = 1602;
        public const int ERROR_INSTALL_FAILURE = 1603;
        public const int ERROR_UNKNOWN_PRODUCT = 1605;
        public const int ERROR_PRODUCT_VERSION = 1638;
        public const int ERROR_INSTALL_REJECTED = 1654;
        public const int ERROR_SUCCESS_REBOOT_INITIATED = 1641;
        public const int ERROR_SUCCESS_REBOOT_REQUIRED = 3010;

        /// <summary>
        /// HRESULT form of ERROR_INSTALL_USEREXIT: the low 16 bits, 0x642, equal 1602, and
        /// unchecked lets this value above int.MaxValue become negative.
        /// </summary>
        public const int HR_ERROR_INSTALL_USEREXIT = unchecked((int)0x80070642);

        /// <summary>
        /// Any non-zero code counts, so 3010 makes this return true.
        /// </summary>
        public static bool Failed(int errorCode) => errorCode != ERROR_SUCCESS;

        public static bool Succeeded(int errorCode) => errorCode == ERROR_SUCCESS;
    }
}

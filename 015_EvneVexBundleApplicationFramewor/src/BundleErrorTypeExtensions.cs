/*
 * Translates the native engine's error type into BundleErrorType by matching names. Six kinds are
 * handled: elevation, Windows Installer, exe package, HTTP server authentication, HTTP proxy
 * authentication and apply; any other value throws ArgumentOutOfRangeException.
 */
using System;
using NativeErrorType = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorType;

namespace EvneVex.BundleApplicationFramework
{
    internal static class BundleErrorTypeExtensions
    {
        public static BundleErrorType ToBundleErrorType(this NativeErrorType errorType)
        {
            switch (errorType)
            {
                case NativeErrorType.Elevate: return BundleErrorType.Elevate;
                case NativeErrorType.WindowsInstaller: return BundleErrorType.WindowsInstaller;
                case NativeErrorType.ExePackage: return BundleErrorType.ExePackage;
                case NativeErrorType.HttpServerAuthentication: return BundleErrorType.HttpServerAuthentication;
                case NativeErrorType.HttpProxyAuthentication: return BundleErrorType.HttpProxyAuthentication;
                case NativeErrorType.Apply: return BundleErrorType.Apply;

                default: throw new ArgumentOutOfRangeException(nameof(errorType), errorType, "Unknown error type");
            }
        }
    }
}

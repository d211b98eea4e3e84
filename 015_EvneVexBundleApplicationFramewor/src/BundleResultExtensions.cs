/*
 * Translates results between the engine's Result and the framework's BundleResult in both
 * directions, with one case per member and matching names. The two switches list the same
 * seventeen members, so converting a listed value one way and back returns the original. Anything
 * outside those cases throws ArgumentOutOfRangeException instead of being mapped to a default.
 */
using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace EvneVex.BundleApplicationFramework
{
    static class BundleResultExtensions
    {
        /// <summary>
        /// Engine to framework: for example Result.Retry becomes BundleResult.Retry.
        /// </summary>
        public static BundleResult ToBundleResult(this Result result)
        {
            switch (result)
            {
                case Result.Error: return BundleResult.Error;
                case Result.None: return BundleResult.None;
                case Result.Ok: return BundleResult.Ok;
                case Result.Cancel: return BundleResult.Cancel;
                case Result.Abort: return BundleResult.Abort;
                case Result.Retry: return BundleResult.Retry;
                case Result.Ignore: return BundleResult.Ignore;
                case Result.Yes: return BundleResult.Yes;
                case Result.No: return BundleResult.No;
                case Result.Close: return BundleResult.Close;
                case Result.Help: return BundleResult.Help;
                case Result.TryAgain: return BundleResult.TryAgain;
                case Result.Continue: return BundleResult.Continue;
                case Result.Download: return BundleResult.Download;
                case Result.Restart: return BundleResult.Restart;
                case Result.Suspend: return BundleResult.Suspend;
                case Result.Timeout: return BundleResult.Timeout;
                // An engine value with no listed member, such as an integer cast to Result, throws
                // rather than passing through silently.
                default: throw new ArgumentOutOfRangeException("result", result, "Unknown result type");
            }
        }

        /// <summary>
        /// Framework to engine, the inverse of ToBundleResult; a value such as BundleResult.Ignore
        /// comes back as Result.Ignore.
        /// </summary>
        public static Result ToResult(this BundleResult result)
        {
            switch (result)
            {
                case BundleResult.Error: return Result.Error;
                case BundleResult.None: return Result.None;
                case BundleResult.Ok: return Result.Ok;
                case BundleResult.Cancel: return Result.Cancel;
                case BundleResult.Abort: return Result.Abort;
                case BundleResult.Retry: return Result.Retry;
                case BundleResult.Ignore: return Result.Ignore;
                case BundleResult.Yes: return Result.Yes;
                case BundleResult.No: return Result.No;
                case BundleResult.Close: return Result.Close;
                case BundleResult.Help: return Result.Help;
                case BundleResult.TryAgain: return Result.TryAgain;
                case BundleResult.Continue: return Result.Continue;
                case BundleResult.Download: return Result.Download;
                case BundleResult.Restart: return Result.Restart;
                case BundleResult.Suspend: return Result.Suspend;
                case BundleResult.Timeout: return Result.Timeout;
                // Keep this list in step with ToBundleResult; a member added to only one switch
                // breaks the round trip for that value.
                default: throw new ArgumentOutOfRangeException("result", result, "Unknown result type");
            }
        }
    }
}

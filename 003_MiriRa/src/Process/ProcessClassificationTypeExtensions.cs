using System;
using System.Runtime.CompilerServices;
using Renravel.Common;

namespace MiriRa.Process
{
    public static class ProcessClassificationTypeExtensions
    {
        /// <summary>
        /// Determines whether the [source] is a corrective process.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception">determining if [{0}] is a corrective process</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsCorrectiveProcess(this ProcessClassificationType source) {
            // True when the classification carries Redo or Reversal, as tested by HasAnyFlag.
            try {
                return source.HasAnyFlag(ProcessClassificationType.Redo, ProcessClassificationType.Reversal);
            }
            catch (Exception ex) {
                // Logs with the value and rethrows with the original stack, so callers still see
                // the failure.
                ex.LogException("determining if [{0}] is a corrective process", source);
                throw;
            }
        }

        /// <summary>
        /// Determines whether the [source] is a UI process.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception">determining if [{0}] is a UI process</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsUiProcess(this ProcessClassificationType source) {
            try {
                // Any of the three view kinds marks a UI process; EventHandler or Initialization
                // alone does not.
                return source.HasAnyFlag(ProcessClassificationType.View,
                    ProcessClassificationType.ViewElement,
                    ProcessClassificationType.ViewElementPack);
            }
            catch (Exception ex) {
                ex.LogException("determining if [{0}] is a UI process", source);
                throw;
            }
        }

        /// <summary>
        /// Determines whether [source] requires a session identity token.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception">determining if [{0}] requires a session token.</exception>
        /// A boolean value indicating whether the specified process type source requires an identity session token
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool RequiresIdentityToken(this ProcessClassificationType source) {
            try {
                // Each argument combines a view kind with a role (event handler or
                // initialization). What counts as a match for a combined value is decided by
                // HasAnyFlag.
                return source.HasAnyFlag(ProcessClassificationType.View | ProcessClassificationType.EventHandler,
                    ProcessClassificationType.View | ProcessClassificationType.Initialization,
                    ProcessClassificationType.ViewElementPack | ProcessClassificationType.EventHandler,
                    ProcessClassificationType.ViewElement | ProcessClassificationType.EventHandler);
            }
            catch (Exception ex) {
                ex.LogException("determining if [{0}] requires a session token.", source);
                throw;
            }
        }

        /// <summary>
        /// Determines whether the [source] is a UI initialization process.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception">determining if [{0}] is a UI initialization process</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsUiInitializationProcess(this ProcessClassificationType source) {
            try {
                // This list also holds ViewElementPack | EventHandler, so a process can pass here
                // without Initialization being set.
                return source.HasAnyFlag(ProcessClassificationType.View | ProcessClassificationType.Initialization,
                    ProcessClassificationType.ViewElementPack | ProcessClassificationType.EventHandler);
            }
            catch (Exception ex) {
                ex.LogException("determining if [{0}] is a UI initialization process", source);
                throw;
            }
        }
    }
}

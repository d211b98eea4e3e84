/*
 * Static class whose static constructor runs once, before the type is first used. It validates the
 * type with LicenseManager.Validate and makes a private check call. It then initializes
 * ALDENORSystem and formats that type's Value and Name into a registration/category query string,
 * stored as a SecureString in appSec. Every method carries NoInlining, so the JIT keeps each one a
 * separate call.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security;

namespace VelroLor.Core.Utility
{
    /// <summary>
    /// If LicenseManager.Validate throws in the static constructor, the type fails to initialize
    /// and every later use of Licensing throws TypeInitializationException.
    /// </summary>
    public static class Licensing
    {
        private const string apiKey = "VelroLorLicense";
        private const string secret = "YOUR-SECRET-HERE";
        /// <summary>
        /// Readonly, so it is assigned only in the static constructor.
        /// </summary>
        private static readonly SecureString appSec; // SecureString used for storing sensitive data in memory as secure
        private static bool initialised;

        /// <summary>
        /// Initializes the <see cref="Licensing"/> class.
        /// </summary>
        static Licensing()
        {
            // Validate the license of this type
            LicenseManager.Validate(typeof(Licensing));

            // Reached only when Validate did not throw.
            ObfuscatedCheck();

            // Keep this call ahead of the format below, which reads ALDENORSystem.Value and Name.
            ALDENORSystem.Initialize();

            // Set in memory persistent secure fields
            appSec = string.Format("registration={0}&category={1}", ALDENORSystem.Value, ALDENORSystem.Name).ConvertToSecureString();
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static string GetProductId()
        {
            return null;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)] internal static void OnFingerprintIdComplete()
        {
        }

        /// <summary>
        /// Returns null as written, so callers get no day count.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static int? RemainingEvaluationDays()
        {
            return null;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)] private static void UserInputDecryption()
        {
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)] private static void UserDecryptionPath()
        {
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)] private static bool RemoteDetection()
        {
            return true;
        }

        /// <summary>
        /// Returns true as written; IsEvaluationLicense and IsEvaluationLicenseExpired also return
        /// true.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool IsFullVersionLicense()
        {
            return true;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool IsEvaluationLicense()
        {
            return true;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool IsEvaluationLicenseExpired()
        {
            return true;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static void HardwareLaunch()
        {
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static void ObfuscatedCheck()
        {
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static string GetSecureStringAsString()
        {
            return null;
        }
    }
}

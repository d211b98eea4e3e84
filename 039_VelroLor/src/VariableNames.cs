/*
 * Gathers the string names of shared variables as constants. A constant's identifier and its
 * string can differ, as with ReferralSource and InstallFolder.
 */
using System;

namespace VelroLor
{
    public static class VariableNames
    {
        public const String Company = "RegistrationCompany";

        public const String Email = "RegistrationEmail";

        public const String FirstName = "RegistrationFirstName";

        public const String LastName = "RegistrationLastName";

        public const String ReferralSource = "RegistrationHearUs";

        /// <summary>
        /// nameof gives the string "InstallLibraries", so renaming this member also renames the
        /// variable.
        /// </summary>
        public const String InstallLibraries = nameof(InstallLibraries);

        public const String InstallFolder = "InstallDirStudio";

        public const String DotNetHostingVersion = nameof(DotNetHostingVersion);

        public const String BundleRebootPending = nameof(BundleRebootPending);
    }
}

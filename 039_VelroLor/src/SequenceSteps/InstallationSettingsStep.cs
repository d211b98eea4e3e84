/*
 * Reads the install folder and the core-library flag from bundle engine variables when
 * constructed, holds them for the page to edit, and writes them back to the same variables in
 * Apply. The folder text is passed through the engine's FormatString on load, so the property
 * holds the expanded path, not the raw variable text. IsValidInstallFolder checks a candidate
 * folder by formatting it and resolving it to a full path, and reports any exception's message.
 */
using VelroLor.Resources;
using VelroLor.Sequences;
using System;
using System.IO;

namespace VelroLor.SequenceSteps
{
    public class InstallationSettingsStep
    {
        public InstallationSettingsStep(InstallSequence sequence)
        {
            Sequence = sequence;
            InitializeFromBundleApplication();
        }

        public InstallSequence Sequence { get; }      

        public bool InstallCoreLibraries { get; set; }
        public string InstallFolder { get; set; }

        private void InitializeFromBundleApplication()
        {
            var installDirUnformatted = BundleApplication.Current.Engine.GetStringVariable("InstallDirStudio");
            InstallFolder = BundleApplication.Current.Engine.FormatString(installDirUnformatted);

            var libCheckBoxValue = BundleApplication.Current.Engine.GetNumericVariable("InstallLibraries");
            // Only a stored value of exactly 1 counts as checked; 0, 2 or any other number leaves
            // the flag false.
            InstallCoreLibraries = libCheckBoxValue == 1L;
        }

        public void Apply()
        {
            // Writes back the formatted path read at construction, or the user's edit, not the
            // unformatted text that was originally in the variable.
            BundleApplication.Current.Engine.SetVariable("InstallDirStudio", InstallFolder);
            BundleApplication.Current.Engine.SetVariable("InstallLibraries", InstallCoreLibraries ? 1L : 0L);
        }

        internal static bool IsValidInstallFolder(string installFolder, out string message)
        {
            message = null;

            try
            {
                var installDir = BundleApplication.Current.Engine.FormatString(installFolder);
                // The result is discarded; the call is made only for the exception GetFullPath
                // throws on a path it cannot resolve.
                var fullPath = Path.GetFullPath(installDir);
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }

            // The message stays null only when both calls succeed, so a null message means the
            // folder is valid.
            return message == null;
        }
    }
}

/*
 * Lazily creates one instance of each step, passing itself as their sequence, and validates before
 * committing. ValidateSequence checks the install folder and records an engine error if it is
 * invalid. Only when the engine reports no failure are both steps' values written to engine
 * variables.
 */
using VelroLor.SequenceSteps;

namespace VelroLor.Sequences
{
    public class InstallSequence : SequenceBase
    {
        private UserRegistrationStep _userRegistration;
        /// <summary>
        /// The step is built on first access, and its constructor reads its initial values at that
        /// point.
        /// </summary>
        public UserRegistrationStep UserRegistrationStep => _userRegistration ?? (_userRegistration = new UserRegistrationStep(this));

        private InstallationSettingsStep _installationSettings;
        public InstallationSettingsStep InstallationSettingsStep => _installationSettings ?? (_installationSettings = new InstallationSettingsStep(this));

        internal override void ValidateSequence()
        {
            ValidateInstallationSettingsStep();

            // If a failure was reported, such as the one VariableInvalid records, neither step is
            // applied and the engine variables keep their earlier values.
            if (!BundleApplication.Current.Engine.CheckFailed())
            {
                UserRegistrationStep.Apply();
                InstallationSettingsStep.Apply();
            }
        }

        private void ValidateInstallationSettingsStep()
        {
            if (!InstallationSettingsStep.IsValidInstallFolder(InstallationSettingsStep.InstallFolder, out var installFolderError))
            {
                VariableInvalid("InstallDirStudio", installFolderError);
            }
        }

        private static void VariableInvalid(string variableName, string message)
        {
            // Fills {0} with the variable name and {1} with the exception message, for example
            // "The InstallDirStudio variable is invalid. " followed by that message.
            BundleApplication.Current.SetError(87, "The {0} variable is invalid. {1}", variableName, message);
        }
    }
}

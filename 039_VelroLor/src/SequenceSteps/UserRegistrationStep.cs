/*
 * Loads registration details (first and last name, company, email) and a referral source from
 * per-user registry values when constructed, holds them for editing, and copies them into bundle
 * engine variables in Apply. Read turns a missing key, a missing value or any registry exception
 * into an empty string, so every property starts as a string rather than null.
 */
using VelroLor.Sequences;
using Microsoft.Win32;
using System;

namespace VelroLor.SequenceSteps
{
    public class UserRegistrationStep
    {
        public UserRegistrationStep(InstallSequence sequence)
        {
            Sequence = sequence;

            InitializeFromBundleApplication();
        }

        public InstallSequence Sequence { get; }

        public string Company { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }

        public string ReferralSource { get; set; }

        private void InitializeFromBundleApplication()
        {
            FirstName = Read("Registration", "FirstName");
            LastName = Read("Registration", "LastName");
            Company = Read("Registration", "Company");
            Email = Read("Registration", "EmailAddress");

            // The referral source comes from the Install subkey, while the other four fields come
            // from Registration.
            ReferralSource = Read("Install", "HearUs");
        }

        public void Apply()
        {
            // Engine variable names differ from the registry value names; for example, the value
            // read as EmailAddress is written as RegistrationEmail.
            BundleApplication.Current.Engine.SetVariable("RegistrationFirstName", FirstName);
            BundleApplication.Current.Engine.SetVariable("RegistrationLastName", LastName);
            BundleApplication.Current.Engine.SetVariable("RegistrationCompany", Company);
            BundleApplication.Current.Engine.SetVariable("RegistrationEmail", Email);
            BundleApplication.Current.Engine.SetVariable("RegistrationHearUs", ReferralSource);
        }

        public string Read(string nodeName, string keyName)
        {
            try
            {
                var path = $@"SOFTWARE\Renravel\{nodeName}";
                var key = Registry.CurrentUser.OpenSubKey(path);
                // OpenSubKey gives null for a missing key and GetValue gives null for a missing
                // value; the null-conditional chain turns both into an empty string.
                return key?.GetValue(keyName)?.ToString() ?? string.Empty;
            }
            catch (Exception)
            {
                // Failures such as denied access are reported the same way as absent data.
                return string.Empty;
            }
        }
    }
}

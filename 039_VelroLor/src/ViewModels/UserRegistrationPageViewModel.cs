/*
 * Backs the registration page by wrapping a UserRegistrationStep. Each text field is a
 * TextBoxViewModel that gets a validator and getter and setter lambdas on the matching model
 * property. Edits therefore land directly on the step that InstallSequence later applies to the
 * engine. Validators return an error message, or null when the text is acceptable. The referral
 * source is a plain property chosen from a fixed list.
 */
using VelroLor.Resources;
using VelroLor.SequenceSteps;
using EvneVex.UI.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;

namespace VelroLor.ViewModels
{
    class UserRegistrationPageViewModel : BundleUIWizardPageViewModel<InstallWizardViewModel>
    {
        internal UserRegistrationPageViewModel(InstallWizardViewModel wizard, UserRegistrationStep model)
            : base(wizard)
        {
            Title = "License Information";
            Model = model;

            FirstName = new TextBoxViewModel(ValidateFirstName, () => Model.FirstName, t => Model.FirstName = t);
            LastName = new TextBoxViewModel(ValidateLastName, () => Model.LastName, t => Model.LastName = t);
            Company = new TextBoxViewModel(ValidateCompany, () => Model.Company, t => Model.Company = t);
            Email = new TextBoxViewModel(ValidateEmail, () => Model.Email, t => Model.Email = t);

            ReferralSource = Model.ReferralSource;
        }

        /// <summary>
        /// The blank first entry matches the empty string ReferralSource returns when the model
        /// holds null, so the list always contains the current value in the unchosen case.
        /// </summary>
        public IList<string> AvailableReferralSources { get; } = new[]
        {
            "",
            "Internet Search",
            "Social Network",
            "Recommendation",
            "Publication",
            "Event",
            "Other"
        };

        public UserRegistrationStep Model { get; }
        public ITextBoxViewModel FirstName { get; }
        public ITextBoxViewModel LastName { get; }
        public ITextBoxViewModel Company { get; }
        public ITextBoxViewModel Email { get; }

        public string ReferralSource
        {
            // Null is shown as empty so a bound selector picks the blank entry rather than
            // nothing.
            get { return Model.ReferralSource ?? string.Empty; }
            set
            {
                // Compares against the raw model value, so choosing the blank entry while the
                // model holds null counts as a change and stores an empty string.
                if (value != Model.ReferralSource)
                {
                    Model.ReferralSource = value;
                    NotifyPropertyChanged(nameof(ReferralSource));
                }
            }
        }

        private string ValidateEmail(string text)
        {
            bool IsValidEmail(string email)
            {
                try
                {
                    var addr = new MailAddress(email);
                    return addr.Address == email;
                }
                catch
                {
                    // Text that MailAddress cannot parse counts as invalid instead of propagating
                    // an exception.
                    return false;
                }
            }

            // An empty field gets a prompt to enter an address, while non-empty text that fails
            // parsing gets a separate message.
            if (string.IsNullOrEmpty(text))
            {
                return "Please enter your email address.";
            }

            if (!IsValidEmail(text))
            {
                return "Invalid email address.";
            }

            return null;
        }

        private string ValidateFirstName(string text)
        {
            // Only null or empty text fails, so whitespace such as "  " is accepted; the last-name
            // and company validators apply the same rule.
            if (text == null || !text.Any())
            {
                return "Please enter your first name.";
            }

            return null;
        }

        private string ValidateLastName(string text)
        {
            if (text == null || !text.Any())
            {
                return "Please enter your last name.";
            }

            return null;
        }

        private string ValidateCompany(string text)
        {
            if (text == null || !text.Any())
            {
                return "Please enter your company.";
            }

            return null;
        }
    }
}

/*
 * Describes the registration form's bindable contract as four settable DelegateCommand properties
 * for the OK, Cancel, verify and re-register actions, and five settable strings holding the
 * entered registration details.
 */
using Renravel.Infrastructure.Composition;
using Prism.Commands;

namespace Renravel.UI.View.Registration
{
    /// <summary>
    /// The registration form shown at start while the registration information isn't confirmed.
    /// </summary>
    public interface IRegistrationViewModel : IViewModel
    {
        DelegateCommand OkButtonCommand { get; set; }
        DelegateCommand CancelButtonCommand { get; set; }
        DelegateCommand VerifyRegistrationCommand { get; set; }
        DelegateCommand ReregisterCommand { get; set; }
        /// <summary>
        /// Each field has both get and set, so a two-way binding can write edited text back into
        /// it.
        /// </summary>
        string RegistrationFirstName { get; set; }
        string RegistrationLastName { get; set; }
        string RegistrationCompany { get; set; }
        string RegistrationEmail { get; set; }
        string RegistrationActivationId { get; set; }
    }
}

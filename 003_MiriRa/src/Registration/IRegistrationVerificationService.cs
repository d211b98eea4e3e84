/*
 * Declares registration calls. Activation and re-registration take company, name and email
 * details, and activation also takes an id; both return the raw HttpResponseMessage. The two
 * verification calls return a RegistrationVerificationResult instead.
 */
using System.Net.Http;

namespace MiriRa.Registration
{
    public interface IRegistrationVerificationService
    {
        HttpResponseMessage ActivateRenravel(string company, string firstName, string lastName, string activationId, string emailAddress);
        RegistrationVerificationResult CheckIsVerifyRegistration();
        RegistrationTokenDetails GetRegistrationTokenDetails();
        HttpResponseMessage ReregisterRenravel(string company, string firstName, string lastName, string emailAddress);
        RegistrationVerificationResult VerifyRegistration();
    }
}

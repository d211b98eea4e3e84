/*
 * Wraps a single settable RegistrationStatus value.
 */
namespace MiriRa.Registration
{
    public class RegistrationVerificationResult
    {
        public RegistrationStatus Status { get; set; }
    }
}

/*
 * Converts registration details to and from a decrypted token string made of six
 * semicolon-separated fields: status, activation id, email, machine id, initial start date and
 * last verification date. LoadRegistrationTokenDetails splits the string and fills each property
 * by position. RetrieveDecryptedRegistrationToken writes the same fields back in the same order,
 * so the two methods must keep identical field positions.
 */
using System;
using System.Linq;

namespace MiriRa.Registration
{
    public class RegistrationTokenDetails
    {
        public RegistrationStatus RegistrationStatus { get; set; }

        public string ActivationId { get; set; }

        public string Email { get; set; }

        public string MachineId { get; set; }

        public DateTime InitialStartDate { get; set; }

        public DateTime? LastVerificationDate { get; set; }

        internal static RegistrationTokenDetails LoadRegistrationTokenDetails(string decryptedRegistrationToken)
        {
            RegistrationTokenDetails details = null;

            // Splitting keeps empty entries, so an empty field still holds its position and later
            // fields keep their indexes.
            var tokenComponents = decryptedRegistrationToken.Split(new char[] {';'});

            details = new RegistrationTokenDetails();

            // ElementAtOrDefault gives null for a missing position, so a short token leaves the
            // remaining properties at their defaults instead of throwing.
            var registrationStatus = tokenComponents.ElementAtOrDefault(0);
            if (!string.IsNullOrEmpty(registrationStatus))
            {
                details.RegistrationStatus = registrationStatus.ToEnum<RegistrationStatus>();
            }

            details.ActivationId = tokenComponents.ElementAtOrDefault(1);
            details.Email = tokenComponents.ElementAtOrDefault(2);
            details.MachineId = tokenComponents.ElementAtOrDefault(3);

            var initialStartDate = tokenComponents.ElementAtOrDefault(4);
            // A missing or unparsable date leaves InitialStartDate at DateTime.MinValue.
            if (!string.IsNullOrEmpty(initialStartDate) && DateTime.TryParse(initialStartDate, out var initialStartDateValue))
            {
                details.InitialStartDate = initialStartDateValue;
            }

            // An empty sixth field, as written when LastVerificationDate is null, reads back as
            // null.
            var lastVerificationDate = tokenComponents.ElementAtOrDefault(5);
            if (!string.IsNullOrEmpty(lastVerificationDate) && DateTime.TryParse(lastVerificationDate, out var lastVerificationDateValue))
            {
                details.LastVerificationDate = lastVerificationDateValue;
            }

            return details;
        }

        internal string RetrieveDecryptedRegistrationToken()
        {
            // Short date strings drop the time of day, so a round trip keeps only the date part.
            var formattedLastVerificationDate = LastVerificationDate != null ? LastVerificationDate.Value.ToShortDateString() : string.Empty;
            var decryptedToken = string.Format("{0};{1};{2};{3};{4};{5}", RegistrationStatus, ActivationId, Email, MachineId, InitialStartDate.ToShortDateString(), formattedLastVerificationDate);
            return decryptedToken;
        }
    }
}

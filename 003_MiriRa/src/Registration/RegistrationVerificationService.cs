/*
 * Every server call goes through Post, which sends its strings as one JSON array and turns
 * connection failures into a 503 response, so callers only test IsSuccessStatusCode. Successful
 * activation and verification answers go to StoreStatus, which sets the status and date on the
 * token details and writes them back. ReadRegistrationToken undoes that encryption for every read.
 * Verification needs a successful activation first, because in this class only ActivateRenravel
 * sets the activation id and e-mail that it sends.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;
using Renravel.Common.Encryption;
using Renravel.Common.ServiceLocation;
using MiriRa.Configuration;

namespace MiriRa.Registration
{
    /// <summary>
    /// Checks and changes the studio's registration with the licence server at
    /// <see cref="Settings.LicenseServerBaseAddress"/>. The server's answer is kept, encrypted with
    /// the settings' default key, as the registration token under Software\Renravel\Registration.
    /// Nothing is granted here: a status comes only from the server, and a server that can't be
    /// reached or refuses leaves the studio unverified.
    /// </summary>
    public class RegistrationVerificationService : IRegistrationVerificationService
    {
        /// <summary>
        /// Both StoreStatus and ReadRegistrationToken use this key under HKEY_CURRENT_USER, so each
        /// Windows user has a token of their own.
        /// </summary>
        private const string RegistrationKeyName = @"Software\Renravel\Registration";
        private const string RegistrationTokenValueName = "Registration Token";

        public static IRegistrationVerificationService Current => ServiceFactory.Current.GetSingleton<IRegistrationVerificationService>();

        /// <inheritdoc />
        public HttpResponseMessage ActivateRenravel(string company, string firstName, string lastName, string activationId, string emailAddress)
        {
            // The stored details are loaded first so the stored machine id is sent, and the same
            // object is written back with the stored InitialStartDate kept.
            var details = GetRegistrationTokenDetails();
            // The server reads the values by position in the JSON array: company, first name, last
            // name, activation id, e-mail, machine id.
            var response = Post("api/ActivateRenravel/", company, firstName, lastName, activationId, emailAddress, details.MachineId);
            // A failed activation leaves the registry untouched; the response still goes back to
            // the caller.
            if (response.IsSuccessStatusCode)
            {
                details.ActivationId = activationId;
                details.Email = emailAddress;
                StoreStatus(details, response);
            }

            return response;
        }

        /// <inheritdoc />
        public RegistrationVerificationResult CheckIsVerifyRegistration()
        {
            // Reads the stored token only; without one the studio is unlicensed.
            var token = ReadRegistrationToken();
            return new RegistrationVerificationResult
            {
                Status = token == null ? RegistrationStatus.Unlicensed : RegistrationTokenDetails.LoadRegistrationTokenDetails(token).RegistrationStatus
            };
        }

        /// <inheritdoc />
        public RegistrationTokenDetails GetRegistrationTokenDetails()
        {
            var token = ReadRegistrationToken();
            // With no token, the fresh details use this machine's name and today as the start
            // date. They are not saved until a StoreStatus call.
            return token != null
                ? RegistrationTokenDetails.LoadRegistrationTokenDetails(token)
                : new RegistrationTokenDetails { RegistrationStatus = RegistrationStatus.Unverified, MachineId = Environment.MachineName, InitialStartDate = DateTime.Today };
        }

        /// <inheritdoc />
        public HttpResponseMessage ReregisterRenravel(string company, string firstName, string lastName, string emailAddress)
        {
            // The answer is not stored; the caller reads the response itself.
            return Post("api/ReregisterRenravel/", company, firstName, lastName, emailAddress, GetRegistrationTokenDetails().MachineId);
        }

        /// <inheritdoc />
        public RegistrationVerificationResult VerifyRegistration()
        {
            var details = GetRegistrationTokenDetails();
            var response = Post("api/VerifyRegistration/", details.ActivationId, details.Email, details.MachineId);
            if (!response.IsSuccessStatusCode)
            {
                // A refusal or an unreachable server: the stored token is left as it was.
                return new RegistrationVerificationResult { Status = RegistrationStatus.Unverified };
            }

            // The server's status overwrites the stored one, and the result reports that new
            // status.
            StoreStatus(details, response);
            return new RegistrationVerificationResult { Status = details.RegistrationStatus };
        }

        /// <summary>
        /// The call blocks on Result. A network failure thrown from there arrives wrapped in an
        /// AggregateException. Other exception types still reach the caller.
        /// </summary>
        private static HttpResponseMessage Post(string path, params string[] values)
        {
            try
            {
                using (var httpClient = new HttpClient(new CustomDelegatingHandler { InnerHandler = new HttpClientHandler() }))
                {
                    var content = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");
                    var response = httpClient.PostAsync(Settings.Current.LicenseServerBaseAddress + path, content).Result;
                    // Reads the whole body into memory while the client is alive, so StoreStatus
                    // and callers can read it after the using block ends.
                    response.Content?.LoadIntoBufferAsync().Wait();
                    return response;
                }
            }
            catch (AggregateException)
            {
                return new HttpResponseMessage(HttpStatusCode.ServiceUnavailable);
            }
            catch (HttpRequestException)
            {
                return new HttpResponseMessage(HttpStatusCode.ServiceUnavailable);
            }
        }

        private static void StoreStatus(RegistrationTokenDetails details, HttpResponseMessage response)
        {
            // The server answers with the status as a JSON string, e.g. "Verified, InformationConfirmed".
            details.RegistrationStatus = JsonConvert.DeserializeObject<string>(response.Content.ReadAsStringAsync().Result).ToEnum<RegistrationStatus>();
            // DateTime.Today holds the date only, with the time at midnight.
            details.LastVerificationDate = DateTime.Today;
            // CreateSubKey opens the key or creates it on the first save. The new encrypted token
            // replaces any earlier value.
            using (var registrationKey = Registry.CurrentUser.CreateSubKey(RegistrationKeyName))
            {
                registrationKey.SetValue(RegistrationTokenValueName, EncryptionUtil.Encrypt(details.RetrieveDecryptedRegistrationToken(), Settings.Current.DefaultKey), RegistryValueKind.String);
            }
        }

        /// <summary>
        /// A missing key, a missing value or an empty value all give null, which callers treat as
        /// no registration.
        /// </summary>
        private static string ReadRegistrationToken()
        {
            using (var registrationKey = Registry.CurrentUser.OpenSubKey(RegistrationKeyName))
            {
                var token = registrationKey?.GetValue(RegistrationTokenValueName) as string;
                return string.IsNullOrEmpty(token) ? null : EncryptionUtil.Decrypt(token, Settings.Current.DefaultKey);
            }
        }

        /// <summary>
        /// Sends the machine's name with every request to the licence server.
        /// </summary>
        public class CustomDelegatingHandler : DelegatingHandler
        {
            /// <summary>
            /// Every request sent through a client built in Post passes here. The base call then
            /// forwards it to the HttpClientHandler set as InnerHandler.
            /// </summary>
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                request.Headers.Add("X-Renravel-Machine", Environment.MachineName);
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}

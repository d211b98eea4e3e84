using Renravel.Common.Identifiers;
using System.ComponentModel;
using System.Security;

namespace MiriRa.WebService
{
	/// <summary>
	/// Defines the functionality for basic security definitions.
	/// </summary>
	public interface IBasicSecurityDefinition : IRestSecurityDefinition, INotifyPropertyChanged
	{
		/// <summary>
		/// User name sent with the password for basic authentication.
		/// </summary>
		string Username { get; set; }

		/// <summary>
		/// Kept as a SecureString so the password is not held as plain text.
		/// </summary>
		SecureString Password { get; set; }
	}
}

namespace Renravel.Infrastructure.UserInterface
{
	/// <summary>
	/// Declares a confirmation result object.
	/// </summary>
	public class ConfirmationResult
	{
		/// <summary>
		/// Gets or sets a <see cref="ConfirmationResultType"/>.
		/// </summary>
		public ConfirmationResultType ConfirmationResultType { get; private set; }

		/// <summary>
		/// Gets or sets the confirmation <see cref="Content"/>.
		/// </summary>
		public object Content { get; set; }

		/// <summary>
		/// Initializes an instance of <see cref="ConfirmationResult"/>.
		/// </summary>
		public ConfirmationResult(ConfirmationResultType confirmationResultType)
		{
			// Initializations
			this.ConfirmationResultType = confirmationResultType;
		}
	}
}

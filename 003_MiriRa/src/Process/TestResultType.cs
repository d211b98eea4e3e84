using Renravel.Common.Attribute;

namespace MiriRa.Process
{
	/// <summary>
	/// Defines the types of results a test can verify.
	/// </summary>
	public enum TestResultType
	{
		/// <summary>
		/// No result type.
		/// </summary>
		[FriendlyName("")]
		None = 0,

		/// <summary>
		/// All values are expected to be true.
		/// </summary>
		[FriendlyName("Are All True")]
		AreAllTrue = 1,

		/// <summary>
		/// All values are expected to be false.
		/// </summary>
		[FriendlyName("Are All False")]
		AreAllFalse = 2,

		/// <summary>
		/// The result is expected to be inconclusive.
		/// </summary>
		[FriendlyName("Is Inconclusive")]
		IsInconclusive = 3,
	}
}

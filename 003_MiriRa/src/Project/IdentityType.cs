namespace MiriRa.Project
{
	/// <summary>
	/// Defines the kinds of models that can provide an identity.
	/// </summary>
	public enum IdentityType
	{
		/// <summary>
		/// A data transfer object.
		/// </summary>
		DataTransfer = 0,

		/// <summary>
		/// An entity.
		/// </summary>
		Entity = 1,
	}
}

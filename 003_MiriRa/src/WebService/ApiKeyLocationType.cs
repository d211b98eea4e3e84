using System;

namespace MiriRa.WebService
{
	/// <summary>
	/// Defines the types of locations where the API key may be applied.
	/// </summary>
	[Flags]
	public enum ApiKeyLocationType
	{
		/// <summary>
		/// Zero value meaning no location is set; it is not a flag to combine.
		/// </summary>
		Unknown,
		Header = 1,
		Query = 2,
	}
}

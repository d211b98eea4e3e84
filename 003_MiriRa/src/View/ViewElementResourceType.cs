namespace MiriRa.View
{
	#region Enum: ViewElementResourceType

	/// <summary>
	/// Specifies the types of resources that a view element can have.
	/// </summary>
	public enum ViewElementResourceType
	{
		/// <summary>
		/// Specifies if the resource is for a script.
		/// </summary>
		Script,
		/// <summary>
		/// Specifies if the resource is a style sheet.
		/// </summary>
		Style,
	}

	#endregion
}

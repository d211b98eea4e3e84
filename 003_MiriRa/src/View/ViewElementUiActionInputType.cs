namespace MiriRa.View
{
	#region Enum: ViewElementUiActionInputType

	/// <summary>
	/// Specifies the types of UI actions inputs.
	/// </summary>
	public enum ViewElementUiActionInputType
	{
		/// <summary>
		/// Indicates a value is needed to be specified.
		/// </summary>
		Value,
		/// <summary>
		/// Indicates the a list of element names are required.
		/// </summary>
		ElementNameList,
		/// <summary>
		/// Indicates one or more view elements are required.
		/// </summary>
		ViewElementList,
		/// <summary>
		/// Indicates a view element is required.
		/// </summary>
		ViewElement,
		/// <summary>
		/// Indicates one or more static UI parameters are required.
		/// </summary>
		StaticUiParameterList,
		/// <summary>
		/// Indicates ono or more dynamic UI parameters are required.
		/// </summary>
		DynamicUiParameterList,
		/// <summary>
		/// Indicates one or more behavior UI parameters are required.
		/// </summary>
		BehaviorUiParameterList,
		/// <summary>
		/// Indicates a file is required.
		/// </summary>
		File,
		/// <summary>
		/// Indicates that multiple files are required.
		/// </summary>
		Files
	}

	#endregion
}

namespace MiriRa.View
{
	#region Interface: IViewElementProvider

	/// <summary>
	/// Defines the functionality for a model definition that provides reference to
	/// view element.
	/// </summary>
	public interface IViewElementProvider
	{
		#region Public Properties

		/// <summary>
		/// Gets the component view element.
		/// </summary>
		IViewElementDefinition ViewElement { get; }

		#endregion
	}

	#endregion
}

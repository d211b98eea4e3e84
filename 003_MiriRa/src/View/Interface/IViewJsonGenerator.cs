namespace MiriRa.View.Interface
{
	/// <summary>
	/// Defines the functionality that generates JSON strings for view and element packs.
	/// </summary>
	public interface IViewJsonGenerator
	{
		/// <summary>
		/// Generates the view.
		/// </summary>
		/// <param name="viewDefinition">The view definition.</param>
		/// <returns>JSON string of the view and its content.</returns>
		string GenerateView(IViewDefinition viewDefinition);

		/// <summary>
		/// Generates the element pack.
		/// </summary>
		/// <param name="viewElementPackDefinition">The view element pack definition.</param>
		/// <returns>JSON string of the element pack and its content.</returns>
		string GenerateElementPack(IViewElementPackDefinition viewElementPackDefinition);
	}
}

namespace MiriRa.View
{
	/// <summary>
	/// Interface for a factory that is responsible for instantiating instances of <see cref="IViewFieldEditorPropertyMapper"/>
	/// for editor type.
	/// </summary>
	public interface IViewFieldEditorPropertyMapperFactory
	{
		/// <summary>
		/// Instantiates a FieldValueDataMapper for view field editor type.
		/// </summary>
		/// <param name="editorTypeName">Editor name of type <see cref="IViewFieldEditorPropertyMapper"/> to be instantiated.
		/// </param>
		/// <returns>A concrete instance that derives from interface
		/// <see cref="IViewFieldEditorPropertyMapper"/> that was found for the
		/// specified source model.</returns>
		IViewFieldEditorPropertyMapper Create(string editorTypeName);
	}
}

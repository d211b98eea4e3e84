namespace MiriRa.View
{
	/// <summary>
	/// Element and attribute names of the serialized view element pack definitions.
	/// </summary>
	public static class RenravelXmlNames
	{
		public const string ViewElementPackDefinition = "ViewElementPackDefinition";
		public const string NamespaceExtension = "NamespaceExtension";
		public const string ElementPackId = "ElementPackId";
		public const string ElementPackName = "ElementPackName";
		public const string LastKnownName = "LastKnownName";
		public const string MergedFrom = "MergedFrom";
		public const string Description = "Description";
		public const string Properties = "Properties";
		public const string ViewDiagram = "ViewDiagram";
	}
}

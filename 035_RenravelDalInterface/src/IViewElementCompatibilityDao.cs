namespace Renravel.Dal.Interface
{
	using Renravel.Common;
	using Renravel.Common.Attribute;

	/// <summary>
	/// Loads view element compatibilities; the model definition DAO factory finds it by its model type.
	/// </summary>
	[ModelTypeAssociation(ModelType.ViewElementCompatibility)]
	public interface IViewElementCompatibilityDao : IModelDefinitionDao
	{
	}
}

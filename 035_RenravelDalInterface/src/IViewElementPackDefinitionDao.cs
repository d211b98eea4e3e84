namespace Renravel.Dal.Interface
{
	using Renravel.Common;
	using Renravel.Common.Attribute;

	/// <summary>
	/// Loads view element packs; the model definition DAO factory finds it by its model type.
	/// </summary>
	[ModelTypeAssociation(ModelType.ViewElementPack)]
	public interface IViewElementPackDefinitionDao : IModelDefinitionDao
	{
	}
}

namespace Renravel.Dal.Interface
{
	using Renravel.Common;
	using Renravel.Common.Attribute;

	/// <summary>
	/// Loads query service definitions; the model definition DAO factory finds it by its model type.
	/// </summary>
	[ModelTypeAssociation(ModelType.QueryService)]
	public interface IQueryServiceDefinitionDao : IModelDefinitionDao
	{
	}
}

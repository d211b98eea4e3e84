namespace Renravel.Dal.Interface
{
	using Renravel.Common;
	using Renravel.Common.Attribute;

	/// <summary>
	/// Loads change history; the model definition DAO factory finds it by its model type.
	/// </summary>
	[ModelTypeAssociation(ModelType.ChangeLog)]
	public interface IChangeHistoryDao : IModelDefinitionDao
	{
	}
}

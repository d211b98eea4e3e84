namespace Renravel.Dal.Interface
{
	using Renravel.Common;
	using Renravel.Common.Attribute;

	/// <summary>
	/// Loads data transfer definitions; the model definition DAO factory finds it by its model type.
	/// </summary>
	[ModelTypeAssociation(ModelType.DataTransfer)]
	public interface IDataTransferDefinitionDao : IModelDefinitionDao
	{
	}
}

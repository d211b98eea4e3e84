namespace Renravel.Dal.Interface
{
	using Renravel.Common;
	using Renravel.Common.Attribute;

	/// <summary>
	/// Loads external reference definitions; the model definition DAO factory finds it by its model type.
	/// </summary>
	[ModelTypeAssociation(ModelType.ExternalReference)]
	public interface IExternalReferenceDefinitionDao : IModelDefinitionDao
	{
	}
}

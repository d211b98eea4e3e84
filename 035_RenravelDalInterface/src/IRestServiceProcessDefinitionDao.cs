namespace Renravel.Dal.Interface
{
	using Renravel.Common;
	using Renravel.Common.Attribute;

	/// <summary>
	/// Loads REST service process definitions; the model definition DAO factory finds it by its model type.
	/// </summary>
	[ModelTypeAssociation(ModelType.RestServiceProcess)]
	public interface IRestServiceProcessDefinitionDao : IModelDefinitionDao
	{
	}
}

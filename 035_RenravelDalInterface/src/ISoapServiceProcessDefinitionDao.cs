namespace Renravel.Dal.Interface
{
	using Renravel.Common;
	using Renravel.Common.Attribute;

	/// <summary>
	/// Loads SOAP service process definitions; the model definition DAO factory finds it by its model type.
	/// </summary>
	[ModelTypeAssociation(ModelType.SoapServiceProcess)]
	public interface ISoapServiceProcessDefinitionDao : IModelDefinitionDao
	{
	}
}

namespace Renravel.Dal.Interface
{
	using Renravel.Common;
	using Renravel.Common.Attribute;

	/// <summary>
	/// Loads external process definitions; the model definition DAO factory finds it by its model type.
	/// </summary>
	[ModelTypeAssociation(ModelType.ExternalProcess)]
	public interface IExternalProcessDefinitionDao : IModelDefinitionDao
	{
	}
}

namespace Renravel.Dal.Interface
{
	using Renravel.Common;

	/// <summary>
	/// Returns the model definition data access object for a given model type.
	/// </summary>
	public interface IModelDefinitionDaoFactory
	{
		IModelDefinitionDao Create(ModelType modelType);
	}
}

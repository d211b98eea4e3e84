using MiriRa.BoundedContext;

namespace MiriRa.WebService
{
	/// <summary>
	/// Interface for a REST service process generator.
	/// </summary>
	public interface IRestServiceProcessCodeGenerator
	{
		/// <summary>
		/// Generates the REST service process code.
		/// </summary>
		/// <param name="serviceProcessDefinition">The REST service process definition.</param>
		/// <param name="operatingContext">Defines the extents within which the REST service process code
		/// is to be generated as well as the reporting mechanism for the generation of the REST service process code.
		/// </param>
		/// <returns>The code generated for the specified REST service process definition.</returns>
		string Generate(IRestServiceProcessDefinition serviceProcessDefinition, IOperatingContext operatingContext);
	}
}

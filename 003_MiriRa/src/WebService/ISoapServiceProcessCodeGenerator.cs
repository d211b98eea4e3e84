using MiriRa.BoundedContext;

namespace MiriRa.WebService
{
	/// <summary>
	/// Interface for a Soap service process generator.
	/// </summary>
	public interface ISoapServiceProcessCodeGenerator
	{
		/// <summary>
		/// Generates the soap service process code.
		/// </summary>
		/// <param name="serviceProcessDefinition">The Soap service process definition.</param>
		/// <param name="operatingContext">Defines the extents within which the Soap service process code
		/// is to be generated as well as the reporting mechanism for the generation of the Soap service process code.
		/// </param>
		/// <returns>The code generated for the specified soap service process definition.</returns>
		string Generate(ISoapServiceProcessDefinition serviceProcessDefinition, IOperatingContext operatingContext);
	}
}

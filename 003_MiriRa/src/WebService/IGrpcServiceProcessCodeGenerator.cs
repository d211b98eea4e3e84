using MiriRa.BoundedContext;

namespace MiriRa.WebService
{
	/// <summary>
	/// Interface for a gRPC service process generator.
	/// </summary>
	public interface IGrpcServiceProcessCodeGenerator
	{
		/// <summary>
		/// Generates the gRPC service process code.
		/// </summary>
		/// <param name="serviceProcessDefinition">The gRPC service process definition.</param>
		/// <param name="operatingContext">Defines the extents within which the gRPC service process code
		/// is to be generated as well as the reporting mechanism for the generation of the gRPC service process code.
		/// </param>
		/// <returns>The code generated for the specified gRPC service process definition.</returns>
		string Generate(IGrpcServiceProcessDefinition serviceProcessDefinition, IOperatingContext operatingContext);
	}
}

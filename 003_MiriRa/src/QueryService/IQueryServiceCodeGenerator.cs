using MiriRa.BoundedContext;

namespace MiriRa.QueryService
{
	/// <summary>
	/// Defines the contract for the query service code generator.
	/// </summary>
	public interface IQueryServiceCodeGenerator
	{
		#region Public Methods

		/// <summary>
		/// Generates code for the specified query service definition.
		/// </summary>
		/// <param name="queryServiceDefinition">The query service definition for which to generate the code.</param>
		/// <param name="operatingContext">The current operating context.</param>
		/// <returns>A <see cref="string" /> representing the generated code.</returns>
		string Generate(IQueryServiceDefinition queryServiceDefinition, IOperatingContext operatingContext);

		#endregion Public Methods
	}
}

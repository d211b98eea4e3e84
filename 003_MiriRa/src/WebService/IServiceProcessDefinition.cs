using System.Collections.Generic;
using System.ComponentModel;
using Renravel.Common.Identifiers;
using MiriRa.TypeDefinition;

namespace MiriRa.WebService
{
	#region Interface: IServiceProcessDefinition

	/// <summary>
	/// Defines the functionality for models that represent a service process definition.
	/// </summary>
	public interface IServiceProcessDefinition
		: MiriRa.Common.IModelDefinition, INotifyPropertyChanged
	{
		/// <summary>
		/// Retrieves the complex type definition that represents the output type of this
		/// service process definition.
		/// </summary>
		/// <returns>The complex type definition that represents the output type of this
		/// service process definition.</returns>
		IComplexTypeDefinition GetTypeDefinition();

		/// <summary>
		/// Retrieves all input and output parameters in this service process.
		/// </summary>
		/// <returns>An enumeration of input and output parameters in this service process.</returns>
		IEnumerable<IProcessParameter> RetrieveInputOutputParameters();

		/// <summary>
		/// Retrieves all input parameters in this service process.
		/// </summary>
		/// <returns>An enumeration of all input parameters in this service process.</returns>
		IEnumerable<IProcessParameter> RetrieveInputParameters();

		/// <summary>
		/// Retrieves all output parameters in this service process.
		/// </summary>
		/// <returns>An enumeration of all output parameters in this service process.</returns>
		IEnumerable<IProcessParameter> RetrieveOutputParameters();
	}

	#endregion
}

using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Renravel.Common.Identifiers;
using MiriRa.TypeDefinition;

namespace MiriRa.WebService
{
	/// <summary>
	/// Defines the members for models that provide a process parameter.
	/// </summary>
	[SuppressMessage(
		"Microsoft.Maintainability",
		"CA1506:AvoidExcessiveClassCoupling",
		Justification = "It is appropriate for this class to have high coupling since it " +
			"represents a common base for both input and output parameters.")]
	public interface IProcessParameter : IIdentifierProvider, INotifyPropertyChanged
	{
		/// <summary>
		/// Gets or sets the classification of the parameter.
		/// </summary>
		VariableClassificationType Classification { get; set; }

		/// <summary>
		/// Gets or sets the name of the parameter within the service's WSDL.
		/// </summary>
		string ContractName { get; set; }

		/// <summary>
		/// Gets or sets the SOAP service reference type that the parameter is an instance of.
		/// </summary>
		string ContractType { get; set; }

		/// <summary>
		/// Gets or sets the parameter's data type.
		/// </summary>
		ITypeDefinition DataType { get; set; }

		/// <summary>
		/// Gets or sets the name of the parameter.
		/// </summary>
		string Name { get; set; }

		/// <summary>
		/// Gets or sets the identifier of the parameter type used by this process
		/// </summary>
		ParameterTypeItem ParameterTypeItem { get; set; }

		/// <summary>
		/// Gets or sets whether this parameter is optional.
		/// </summary>
		bool IsOptional { get; set; }
	}
}

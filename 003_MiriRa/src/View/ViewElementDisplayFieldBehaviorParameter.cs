using System;

using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;

namespace MiriRa.View
{
	/// <summary>
	/// A parameter passed to a display field behavior.
	/// </summary>
	public class ViewElementDisplayFieldBehaviorParameter : ICloneable
	{
		#region Properties

		#region ParameterName

		private readonly string parameterName;

		/// <summary>Gets the name of the parameter.</summary>
		/// <value>The name of the parameter.</value>
		public string ParameterName {
			get { return parameterName; }
		}

		#endregion
		#region ParameterDataType

		private readonly ITypeDefinition parameterDataType;

		/// <summary>Gets the data type of the parameter.</summary>
		/// <value>The data type of the parameter.</value>
		public ITypeDefinition ParameterDataType {
			get { return parameterDataType; }
		}

		#endregion
		#region ParameterType

		private readonly VariableType parameterType;

		/// <summary>Gets the type of the parameter.</summary>
		/// <value>The type of the parameter.</value>
		public VariableType ParameterType {
			get { return parameterType; }
		}

		#endregion
		#region IsDynamic

		private bool isDynamic;

		public bool IsDynamic {
			get { return isDynamic; }
			set { isDynamic = value; }
		}

		#endregion
		#region VariableNameProviderId

		private Identifier variableNameProviderId;

		public Identifier VariableNameProviderId {
			get { return variableNameProviderId; }
			set {
				Guard.State(!IsDynamic, "Cannot set VariableNameProvider for a non-dynamic variable.");
				variableNameProviderId = value;
			}
		}

		#endregion
		#region DataTypeProviderId

		private Identifier dataTypeProviderId;

		public Identifier DataTypeProviderId {
			get { return dataTypeProviderId; }
			set {
				Guard.State(!IsDynamic, "Cannot set DataTypeProvider for a non-dynamic variable.");
				dataTypeProviderId = value;
			}
		}

		#endregion
		#region IsOptional

		private bool isOptional;

		public bool IsOptional {
			get { return isOptional; }
			set { isOptional = value; }
		}

		#endregion
		#region SendUiParameters

		private bool sendUiParams;

		public bool SendUiParameters {
			get { return sendUiParams; }
			set { sendUiParams = value; }
		}

		#endregion
		#region IsList

		private bool isList;

		public bool IsList {
			get { return isList; }
			set { isList = value; }
		}

		#endregion

		#endregion
		#region Constructors

		/// <summary>Initializes a new instance
		/// of the <see cref="MiriRa.View.ViewElementDisplayFieldBehaviorParameter"/> class.</summary>
		/// <param name="parameterName">Name of the parameter.</param>
		/// <param name="parameterDataType">Data type of the parameter.</param>
		/// <param name="parameterType">Type of the parameter.</param>
		public ViewElementDisplayFieldBehaviorParameter(string parameterName, ITypeDefinition parameterDataType, VariableType parameterType)
		{
			// A fixed parameter needs a non-empty name and a data type; IsDynamic stays false, so
			// the provider ids are left unset.
			Guard.EmptyArgument(parameterName, "parameterName");
			Guard.NullArgument(parameterDataType, "parameterDataType");

			this.parameterName = parameterName;
			this.parameterDataType = parameterDataType;
			this.parameterType = parameterType;
		}

		/// <summary>Initializes a new instance
		/// of the <see cref="MiriRa.View.ViewElementDisplayFieldBehaviorParameter"/> class.</summary>
		/// <param name="typeProviderId">Provider of the parameter's data type.</param>
		/// <param name="nameProviderId">Provider of the parameter's name.</param>
		/// <param name="parameterType">Type of the parameter.</param>
		/// <param name="isOptional">Is the parameter optional?</param>
		/// <param name="isList">Is the parameter a list?</param>
		public ViewElementDisplayFieldBehaviorParameter(Identifier typeProviderId, Identifier nameProviderId, VariableType parameterType, bool isOptional, bool isList)
		{
			// Both provider ids are required because a dynamic parameter's name and data type are
			// resolved through them at runtime.
			Guard.NullArgument(typeProviderId, "typeProviderId");
			Guard.NullArgument(nameProviderId, "nameProviderId");

			// In this form ParameterName and ParameterDataType stay null, so callers must check
			// IsDynamic before reading them.
			IsDynamic = true;
			this.parameterType = parameterType;

			VariableNameProviderId = nameProviderId;
			DataTypeProviderId = typeProviderId;

			IsList = isList;
			IsOptional = isOptional;
		}

		#endregion
		#region Public methods

		/// <summary>
		/// Rebuilds the copy through whichever constructor matches IsDynamic, so the copy passes
		/// the same argument guards as the original.
		/// </summary>
		public object Clone()
		{
			try
			{
				// SendUiParameters is not a constructor argument, so each branch copies it
				// separately through an initializer.
				return IsDynamic ?
					new ViewElementDisplayFieldBehaviorParameter(DataTypeProviderId, VariableNameProviderId, ParameterType, IsOptional, IsList) {
						SendUiParameters = SendUiParameters
					}
				: new ViewElementDisplayFieldBehaviorParameter(parameterName, parameterDataType, parameterType) {
						SendUiParameters = SendUiParameters,
						IsOptional = IsOptional,
						IsList = IsList
					};
			}
			catch (Exception e) {
				// Logs the failure with this type's name, then rethrows it unchanged to the
				// caller.
				ExceptionLogger.LogException(e, "performing operation [Clone] in [{0}]", GetType().Name);
				throw;
			}
		}

		#endregion
		#region ToString

		public override string ToString()
		{
			// A dynamic parameter has no fixed name or data type, so its text shows the provider
			// ids instead.
			if (IsDynamic) {
				return string.Format("VariableNameProviderId: {0}, DataTypeProviderId: {1}, ParameterType: {2}",
					VariableNameProviderId, DataTypeProviderId, ParameterType);
			}
			else {
				return string.Format("ParameterName: {0}, ParameterDataType: {1}, ParameterType: {2}",
					ParameterName, ParameterDataType, ParameterType);
			}
		}

		#endregion
	}
}

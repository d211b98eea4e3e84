/*
 * Builds generated text for an external process definition by driving an
 * ExternalProcessILTextWriter that writes into a StringBuilder. Generate owns the buffer and the
 * writer, calls GenerateCode, and returns the text. GenerateCode emits a fixed sequence: a process
 * block (header, uses statements, method call), then an inputs block, then an outputs block. Uses
 * statements come from the inner type definitions of entity or data-transfer parameters.
 */
using MiriRa.BoundedContext;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using System;
using System.IO;
using System.Linq;
using System.Text;
using MiriRa.Translation;
using MiriRa.TypeDefinition;
using ExceptionLogger = Renravel.Common.ExceptionLogger;

namespace MiriRa.ExternalService
{
	[UsedImplicitly]
	public class ExternalProcessCodeGenerator : IExternalProcessCodeGenerator
	{
		#region Methods
		/// <summary>
		/// The writer and the returned string share one StringBuilder through a StringWriter, so
		/// the text is only read after GenerateCode has finished writing.
		/// </summary>
		public string Generate(IExternalProcessDefinition externalProcessDefinition,
			IOperatingContext operatingContext)
		{
			try
			{
				var text = new StringBuilder();
				var writer = new ExternalProcessILTextWriter(new StringWriter(text), operatingContext);
				
				GenerateCode(writer, externalProcessDefinition, operatingContext);

				return Convert.ToString(text);
			}
			catch (Exception exception)
			{
				// Any failure is logged together with the definition being generated.
				ExceptionLogger.LogException(exception,
					$"generating IL for the external process [{externalProcessDefinition}]");
				
				// A bare throw rethrows the same exception with its stack trace intact.
				throw;
			}
		}

		private void GenerateCode(ExternalProcessILTextWriter writer, IExternalProcessDefinition externalProcessDefinition, IOperatingContext operatingContext)
		{
			Guard.Null(externalProcessDefinition.ExternalReference, "External reference is not defined");

			// The process block must be closed before the inputs and outputs blocks open, and
			// inputs always come before outputs.
			writer.WriteExternalProcessStart(externalProcessDefinition.Namespace.Name, externalProcessDefinition.Name);
			WriteUsesStatements(writer, externalProcessDefinition, operatingContext);
			writer.WriteExternalProcessMethodCall(externalProcessDefinition);
			writer.WriteExternalProcessEnd();

			writer.WriteExternalProcessInputsStart();
			WriteParameters(writer, externalProcessDefinition);
			writer.WriteExternalProcessInputsEnd();

			writer.WriteExternalProcessOutputsStart();
			WriteOutputParameters(writer, externalProcessDefinition);
			writer.WriteExternalProcessOutputsEnd();
		}

		private void WriteUsesStatements(ExternalProcessILTextWriter writer, IExternalProcessDefinition externalProcessDefinition, IOperatingContext operatingContext)
		{
			// Input and output types go into one ReferenceTracker, so a single set of uses
			// statements covers both directions.
			var typeDefinitionReferences = new ReferenceTracker();
			// Only entity and data-transfer parameters contribute; each adds its
			// InnerTypeDefinition rather than the parameter's own data type.
			typeDefinitionReferences.AddRange(externalProcessDefinition.InputParameters.Where(parameter =>
					parameter.DataType.IsEntity() ||
					parameter.DataType.IsDataTransfer())
				.Select(parameter => parameter.DataType.InnerTypeDefinition));

			typeDefinitionReferences.AddRange(externalProcessDefinition.OutputParameters.Where(parameter =>
					parameter.DataType.IsEntity() ||
					parameter.DataType.IsDataTransfer())
				.Select(parameter => parameter.DataType.InnerTypeDefinition));

			writer.WriteUsesStatements(typeDefinitionReferences, operatingContext);
		}

		/// <summary>
		/// Input parameters are written in collection order; an empty collection leaves the inputs
		/// block with nothing between its start and end.
		/// </summary>
		private void WriteParameters(ExternalProcessILTextWriter writer, IExternalProcessDefinition externalProcessDefinition)
		{
			foreach (var parameter in externalProcessDefinition.InputParameters)
			{
				writer.WriteParameterDefinition(parameter);
			}
		}
		
		/// <summary>
		/// Output parameters use the same WriteParameterDefinition call as inputs; only the
		/// surrounding block differs.
		/// </summary>
		private void WriteOutputParameters(ExternalProcessILTextWriter writer, IExternalProcessDefinition externalProcessDefinition)
		{
			foreach (var parameter in externalProcessDefinition.OutputParameters)
			{
				writer.WriteParameterDefinition(parameter);
			}
		}

		#endregion Methods
	}
}

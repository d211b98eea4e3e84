/*
 * Converts an external process definition to and from an XML document whose root element is
 * ExternalProcessDefinition. Serialize writes the id and name as attributes and the linked
 * external reference as an ExternalReferenceId attribute. The description, namespace, class and
 * method names become child elements, each written only when non-empty. Input and output
 * parameters go under Inputs and Outputs containers. Deserialize reads the same shape back: it
 * builds the definition for the given library, then fills its parameter collections. Data types
 * are resolved through the current type service, and external references through the reference
 * service, with "missing" entries created when lookup fails (for references, only when a load
 * context is supplied). Each public method logs any exception and rethrows it unchanged.
 */
namespace MiriRa.ExternalService
{
	using Renravel.Common;
	using Renravel.Common.Identifiers;
	using Renravel.Common.Utility;
	using Renravel.Dal.Interface.DataCarrier.Project;
	using MiriRa.Common;
	using MiriRa.Entity;
	using MiriRa.TypeDefinition;
	using MiriRa.WebService.Interface;

	using System;
    using System.Linq;
    using System.Runtime.CompilerServices;

    using System.Xml.Linq;

	/// <summary>
	/// Provides xml serialization capabilities for an <see cref="IExternalProcessDefinition"/>.
	/// </summary>
	public class ExternalProcessDefinitionXmlSerializer : ModelDefinitionXmlSerializer, IExternalProcessDefinitionXmlSerializer
	{
        /// <inheritdoc/>
		public IExternalProcessDefinition Deserialize(XDocument serializedExternalProcessDefinition, LibraryDco libraryDco)
		{
			// Passing no load context means an ExternalReferenceId that cannot be found resolves
			// to null instead of a created missing reference. A failure in the called overload is
			// logged there and then logged again here before rethrowing.
			try
			{
				return Deserialize(serializedExternalProcessDefinition, libraryDco, null);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "deserializing a external process");
				throw;
			}
		}

		/// <inheritdoc/>
		public IExternalProcessDefinition Deserialize(XDocument serializedExternalProcessDefinition, LibraryDco libraryDco, ModelLoadContext modelLoadContext)
		{
			try
			{
                var externalProcessDefinitionElem = serializedExternalProcessDefinition.RequiredElement("ExternalProcessDefinition");
                // The ExternalProcessId attribute written by Serialize must parse as an
                // Identifier, and it becomes the new definition's id.
                var externalProcessId = Identifier.Parse(externalProcessDefinitionElem.RequiredAttribute("ExternalProcessId"));

                // Name and id go through the constructor, and the remaining fields are set by the
                // initializer. GetReference runs during initialization with the same library and
                // load context.
                var externalProcessDefinition = new ExternalProcessDefinition(externalProcessDefinitionElem.RequiredAttribute("Name"), externalProcessId, libraryDco)
				{
					Description = externalProcessDefinitionElem.OptionalElement<string>("Description"),
					ExternalReference = this.GetReference(externalProcessDefinitionElem, libraryDco, modelLoadContext),
					ExternalNamespace = externalProcessDefinitionElem.OptionalElement<string>("ExternalNamespace"),
					ExternalClassName = externalProcessDefinitionElem.OptionalElement<string>("ExternalClassName"),
					ExternalMethodName = externalProcessDefinitionElem.OptionalElement<string>("ExternalMethodName")
				};
                
				// Parameters are added only after the definition exists, because they go into its
				// own collections. When the Inputs or Outputs element is absent, that collection
				// is left as the constructor made it.
				AddParametersFromElement(externalProcessDefinition.InputParameters, "Inputs", externalProcessDefinitionElem);
				AddParametersFromElement(externalProcessDefinition.OutputParameters, "Outputs", externalProcessDefinitionElem);
				
				return externalProcessDefinition;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "deserializing a external process");
				throw;
			}
		}

		/// <inheritdoc/>
		public XDocument Serialize(IExternalProcessDefinition externalProcessDefinition)
		{
			try
			{
				Guard.NullArgument(externalProcessDefinition, "externalProcessDefinition");

				// Id and Name are attributes. The text fields below are child elements and are
				// skipped when empty, so an empty value is not written at all.
				var externalProcessDefinitionElement = new XElement("ExternalProcessDefinition", new XAttribute("ExternalProcessId", externalProcessDefinition.Id), new XAttribute("Name", externalProcessDefinition.Name));
				if (externalProcessDefinition.Description.IsNotEmpty())
				{
					externalProcessDefinitionElement.Add(new XElement("Description", externalProcessDefinition.Description));
				}
                if (externalProcessDefinition.ExternalReference != null)
                {
					// Only the reference's Id is stored; GetReference turns it back into a
					// definition on load.
					externalProcessDefinitionElement.Add(new XAttribute("ExternalReferenceId", externalProcessDefinition.ExternalReference.Id));
				}
				if (externalProcessDefinition.ExternalNamespace.IsNotEmpty())
                {
                    externalProcessDefinitionElement.Add(new XElement("ExternalNamespace", externalProcessDefinition.ExternalNamespace));
                }
				if (externalProcessDefinition.ExternalClassName.IsNotEmpty())
                {
                    externalProcessDefinitionElement.Add(new XElement("ExternalClassName", externalProcessDefinition.ExternalClassName));
                }
				if (externalProcessDefinition.ExternalMethodName.IsNotEmpty())
                {
                    externalProcessDefinitionElement.Add(new XElement("ExternalMethodName", externalProcessDefinition.ExternalMethodName));
                }
				// The container names "Inputs" and "Outputs" must match those passed to
				// AddParametersFromElement when reading.
				AddParameterElements(externalProcessDefinition.InputParameters, "Inputs", externalProcessDefinitionElement);
				AddParameterElements(externalProcessDefinition.OutputParameters, "Outputs", externalProcessDefinitionElement);
				return new XDocument(externalProcessDefinitionElement);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "serializing External Reference [{0}]", externalProcessDefinition);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
        private void AddParameterElements(ExternalProcessParameterCollection externalProcessDefinitionParameters, string entityType, XElement parentElement)
		{
			// An empty collection writes no container. The filtering comes after the container is
			// added, so a collection whose parameters all lack a data type still writes an empty
			// Inputs or Outputs element.
			if (externalProcessDefinitionParameters.Any())
			{
				var entityElement = new XElement(entityType);
				parentElement.Add(entityElement);

				// Parameters without a data type are dropped, because DataType.Id is needed for
				// the DataType attribute that AddParametersFromElement treats as required.
				var externalProcessParametersTemp = externalProcessDefinitionParameters.Where(currentParameter => currentParameter.DataType != null);

				foreach (var externalProcessDefinitionParameter in externalProcessParametersTemp)
				{
					// A null contract name or type is written as an empty string, since the
					// XAttribute constructor rejects a null value.
					var parameterElement = new XElement("Parameter",
						new XAttribute("Name", externalProcessDefinitionParameter.Name),
						new XAttribute("DataType", externalProcessDefinitionParameter.DataType.Id),
						new XAttribute("ContractName", externalProcessDefinitionParameter.ContractName ?? string.Empty),
						new XAttribute("ContractType", externalProcessDefinitionParameter.ContractType ?? string.Empty));

					// ParameterId is written only when an id is present; on load, a parameter
					// without one is given a fresh GUID.
					if (externalProcessDefinitionParameter.Id != null)
                    {
						parameterElement.SetAttributeValue("ParameterId", externalProcessDefinitionParameter.Id);
                    }

					entityElement.Add(parameterElement);
				}
			}
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		private void AddParametersFromElement(ExternalProcessParameterCollection externalProcessParameters, string entityType, XElement parentElement)
		{
			// XContainer.Element returns null when no child has the name, which is how an absent
			// container is skipped.
			var entityElement = parentElement.Element(entityType);
			if (entityElement != null)
			{
				foreach (var parameterElement in entityElement.Elements("Parameter"))
				{
					var name = parameterElement.RequiredAttribute("Name");
					var dataTypeId = Identifier.Parse(parameterElement.RequiredAttribute("DataType"));
					var dataType = GetParameterDataType(dataTypeId);
					var contractName = parameterElement.OptionalAttribute("ContractName");
					var contractType = parameterElement.OptionalAttribute("ContractType");
					var id = parameterElement.OptionalAttribute("ParameterId");
					// For example, an element with no ParameterId, or with ParameterId="", gets a
					// new GuidIdentifier every time the document is loaded, so its id differs
					// between loads.
					var parameterId = id.IsNotEmpty() ? Identifier.Parse(id) : GuidIdentifier.NewGuid;
					externalProcessParameters.Add(name, contractName, contractType, dataType, parameterId);
				}
			}
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		private ITypeDefinition GetParameterDataType(Identifier dataTypeId)
		{
			// Unlike GetReference, the fallback to a created missing type does not depend on a
			// load context, so an unknown DataType id is handled by the type service instead of by
			// this parser.
			var parameterDataType = TypeDefinitionService.Current.FindById(dataTypeId);
			if (parameterDataType == null)
			{
				// this data type needs to be added as missing
				parameterDataType = TypeDefinitionService.Current.CreateMissingType(dataTypeId);
			}

			return parameterDataType;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private IExternalReferenceDefinition GetReference(XElement externalProcessDefinitionElem, LibraryDco libraryDco, ModelLoadContext modelLoadContext)
        {
			IExternalReferenceDefinition externalReference = null;
            var extReference = externalProcessDefinitionElem.OptionalAttribute("ExternalReferenceId");
			// With the attribute absent or empty, the reference stays null. With an id present but
			// unknown, a missing reference is created only when modelLoadContext is non-null;
			// otherwise null is returned.
			if (extReference.IsNotEmpty())
			{
				var externalReferenceId = Identifier.Parse(extReference);
				externalReference = ExternalReferenceDefinitionService.Current.FindById(externalReferenceId);
				if (externalReference == null && modelLoadContext != null)
				{
					// this external reference needs to be added as missing
					externalReference = ExternalReferenceDefinitionService.Current.CreateMissingExternalReference(externalReferenceId, libraryDco);
				}
            }
            return externalReference;
        }
	}
}

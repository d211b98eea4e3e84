/*
 * Converts variable definitions to and from "Variable" XML elements, using the injected type
 * definition service to resolve data type identifiers. SerializeVariable writes the name, data
 * type id, variable type and flags as attributes, adding Classification, VariableId and IsOverride
 * only when they carry a value. DeserializeVariable reads those attributes back, treating absent
 * optional ones as defaults, and resolves the data type through FindTypeDefinitionUsingAttribute.
 * Both public methods log any exception with ExceptionLogger and rethrow it.
 */
using System;
using System.Xml.Linq;
using Unity;
using System.Runtime.InteropServices;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using Renravel.Common.ServiceLocation;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Exception;

namespace MiriRa.Process
{
    /// <summary>
    ///     Xml converter for variable definitions
    /// </summary>
    [Guid("ABDCB60D-1E5F-4FA4-9DB0-990B8AABF070")]
    [Singleton]
    public class VariableDefinitionXmlSerializer : IVariableDefinitionXmlSerializer
    {
        /// <summary>
        /// Used only by FindTypeDefinitionUsingAttribute, first to look up a data type and then to
        /// fall back when the lookup finds nothing.
        /// </summary>
        private readonly ITypeDefinitionService typeDefinitionService;

        /// <summary>
        ///     Represents the current converter instance
        /// </summary>
        public static IVariableDefinitionXmlSerializer Current
            => ServiceFactory.Current.GetSingleton<IVariableDefinitionXmlSerializer>();

        /// <summary>
        ///     Initializes a new instance of <see cref="VariableDefinitionXmlSerializer" /> class.
        /// </summary>
        /// <param name="typeDefinitionService">  The type definition service. </param>
        public VariableDefinitionXmlSerializer(ITypeDefinitionService typeDefinitionService)
        {
            this.typeDefinitionService = typeDefinitionService;
        }

        /// <summary>
        ///     Creates a variable based on a given variable definition.
        /// </summary>
        /// <param name="variableDefinition">  The variable definition. </param>
        /// <returns>   The converted result. </returns>
        
        public XElement SerializeVariable(IVariableDefinition variableDefinition)
        {
            try
            {
                // The element and attribute names written here must match the ones
                // DeserializeVariable reads.
                var variableDefinitionElement = new XElement("Variable");
                variableDefinitionElement.SetAttributeValue("Name", variableDefinition.MemberName);
                variableDefinitionElement.SetAttributeValue("DataType", variableDefinition.DataType.Id);
                variableDefinitionElement.SetAttributeValue("VariableType", variableDefinition.VariableType);

                // Classification is left out when it is None, and the deserializer reads a missing
                // or empty attribute as None.
                if (variableDefinition.Classification != VariableClassificationType.None)
                {
                    variableDefinitionElement.SetAttributeValue("Classification", variableDefinition.Classification);
                }
                if (variableDefinition.Id != null)
                {
                    variableDefinitionElement.SetAttributeValue("VariableId", variableDefinition.Id);
                }
                // The written flag is true when the variable is marked optional or its data type
                // is a nullable wrapper. For example, a non-optional variable of a
                // nullable-wrapped type is written with IsOptional="true".
                var isOptional = variableDefinition.IsOptional;
                if (!isOptional)
                {
                    isOptional = variableDefinition.DataType.IsNullableWrapper();
                }
                variableDefinitionElement.SetAttributeValue("IsOptional", isOptional);

                variableDefinitionElement.SetAttributeValue("SendUiParameters", variableDefinition.SendUiParameters);

                // IsOverride is written only for overridable definitions whose override mapping
                // differs from Entity.OverrideMapping.Empty; otherwise the attribute is absent.
                if (variableDefinition is IOverridableVariableDefinition overridableVariableDefinition
                    && !Equals(overridableVariableDefinition.OverrideMapping, Entity.OverrideMapping.Empty))
                {
                    variableDefinitionElement.SetAttributeValue("IsOverride", true);
                }

                return variableDefinitionElement;
            }
            catch (Exception exception)
            {
                // The failing definition is included in the log message, and the bare throw keeps
                // the original stack trace.
                ExceptionLogger.LogException(exception, "serializing the variable [{0}]", variableDefinition);
                throw;
            }
        }

        /// <summary>
        ///     Converts a xml variable into a variable definition.
        /// </summary>
        /// <param name="variableDefinitionElement">   The xml element to convert. </param>
        /// <returns>
        ///     The converted result.
        /// </returns>
        
        public IVariableDefinition DeserializeVariable(XElement variableDefinitionElement)
        {
            try
            {
                var name = variableDefinitionElement.RequiredAttribute("Name");
                var typeDefinition = FindTypeDefinitionUsingAttribute(variableDefinitionElement.RequiredAttribute("DataType"));
                var variableType = variableDefinitionElement.RequiredAttribute("VariableType").ToEnum<VariableType>();
                // Classification defaults to an empty string, which leaves the classification at
                // None.
                var classification = variableDefinitionElement.OptionalAttribute("Classification", string.Empty);
                var type = VariableClassificationType.None;

                if (!string.IsNullOrEmpty(classification))
                {
                    type = classification.ToEnum<VariableClassificationType>();
                }

                // This follows the same rule as the serializer: a missing or false IsOptional
                // still becomes true when the resolved type is a nullable wrapper.
                var isOptional = variableDefinitionElement.OptionalAttribute("IsOptional", false);
                if (!isOptional)
                {
                    isOptional = typeDefinition.IsNullableWrapper();
                }
                var sendUiParameters = variableDefinitionElement.OptionalAttribute("SendUiParameters", false);

                // A present, non-empty VariableId is parsed. Otherwise a new GUID identifier is
                // created, so an element without an id gets a different id each time it is
                // deserialized.
                var variableId = variableDefinitionElement.OptionalAttribute("VariableId").IsNotEmpty()
                    ? Renravel.Common.Identifiers.Identifier.Parse(variableDefinitionElement.OptionalAttribute("VariableId"))
                    : Renravel.Common.Identifiers.GuidIdentifier.NewGuid;

                if (typeDefinition == null)
                {
                    throw new MissingDependencyException(
                        $"Cannot find data type {variableDefinitionElement.RequiredAttribute("DataType")} for variable {name}.");
                }

                // IsOptional and SendUiParameters are not constructor arguments, so they are set
                // in the object initializer.
                return new VariableDefinition.VariableDefinition(name, typeDefinition, variableType, type, variableId)
                {
                    IsOptional = isOptional,
                    SendUiParameters = sendUiParameters
                };
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "deserializing variable");
                throw;
            }
        }

        /// <summary>
        /// The data type string is parsed as an identifier. When FindById returns null, the result
        /// of CreateMissingType for the same identifier is returned instead.
        /// </summary>
        private ITypeDefinition FindTypeDefinitionUsingAttribute(string dataType)
        {
            var typeFullName = Renravel.Common.Identifiers.Identifier.Parse(dataType);
            var typeDefinition = typeDefinitionService.FindById(typeFullName);

            return typeDefinition ?? typeDefinitionService.CreateMissingType(typeFullName);
        }
    }
}

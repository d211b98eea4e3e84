/*
 * Writes a validation node's expression-based validations to XML and reads them back. Serialize
 * emits a ValidationNode element holding one Validations element, with one Validation child per
 * entry. Each child carries name, type, severity and flags as attributes, the error message and
 * fix text as CDATA children, and any conditions under an Expressions child. Deserialize asks the
 * factory for a node bound to the diagram context, then rebuilds the validations, parsing message
 * and fix text into expressions and conditions into boolean expressions. Both paths log failures
 * with the owning process definition and rethrow.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Expression;

namespace MiriRa.Process
{
    /// <summary>
    ///     This is a class for xml serialization/deserialization of the validation node.
    /// </summary>
    public class ValidationNodeXmlSerializer : ProcessNodeXmlSerializerBase
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ValidationNodeXmlSerializer" /> class.
        /// </summary>
        /// <param name="processDiagramContext">The process diagram context.</param>
        /// <param name="processNodeFactory">The process node factory.</param>
        public ValidationNodeXmlSerializer(IProcessDiagramContext processDiagramContext, IProcessNodeFactory processNodeFactory)
            : base(processDiagramContext, processNodeFactory)
        {
        }

        /// <summary>
        ///     Gets the name of the XML node that represents the process node.
        /// </summary>
        /// <value>
        ///     The name of the XML node that represents the process node.
        /// </value>
        public override XName NodeName
        {
            get { return "ValidationNode"; }
        }

        /// <summary>
        ///     Deserializes an XML with the specified node name.
        /// </summary>
        /// <param name="serializedElement">The serialized element element.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>
        ///     The deserialized validation node.
        /// </returns>
        public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
        {
            try
            {
                var validationNode = ProcessNodeFactory.CreateNode<ValidationNode>(ProcessDiagramContext);

                // Descendants searches every depth, so a Validations element nested anywhere is
                // found. If several match, each assignment replaces the last and only the final
                // one is kept. If none match, the node keeps whatever Validations the factory gave
                // it.
                foreach (var childElement in serializedElement.Descendants())
                {
                    if (childElement.Name == "Validations")
                    {
                        validationNode.Validations = DeserializeValidations(childElement);
                    }
                }

                return validationNode;
            }
            catch (Exception ex)
            {
                var definition = ExceptionLogger.Try(() => Convert.ToString(ProcessDiagramContext.ProcessDefinition));

                ExceptionLogger.LogException(ex, "deserializing [{0}] on [{1}]", NodeName, definition);
                throw;
            }
        }

        /// <summary>
        ///     Serializes the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>
        ///     XmlElement that represents the serialized structure of the data contained in the given node.
        /// </returns>
        public override XElement Serialize(IProcessNode node)
        {
            try
            {
                var processNode = (ValidationNode)node;

                var element = new XElement(NodeName);
                var validationsElement = new XElement("Validations");

                foreach (var validation in processNode.Validations)
                {
                    var validationElement = new XElement("Validation");
                    validationElement.Add(new XAttribute("Name", validation.Name));
                    // Convert.ToString turns a null message or fix into an empty string, so both
                    // elements are always written for the reader, which fetches them with
                    // RequiredElement.
                    validationElement.Add(new XElement("ErrorMessage", new XCData(Convert.ToString(validation.ErrorMessage))));
                    validationElement.Add(new XElement("Fix", new XCData(Convert.ToString(validation.ErrorFix))));
                    validationElement.Add(new XAttribute("Type", validation.ValidationType));
                    validationElement.Add(new XAttribute("Severity", validation.ValidationSeverity));
                    validationElement.Add(new XAttribute("Suppress", validation.Suppress));
                    // nameof gives the attribute names IsOverridable and AutoOverride, and the
                    // reader uses the same nameof on ExpressionProcessValidation. Renaming either
                    // property therefore changes the XML names expected for files already saved.
                    validationElement.Add(new XAttribute(nameof(validation.IsOverridable), validation.IsOverridable));
                    validationElement.Add(new XAttribute(nameof(validation.AutoOverride), validation.AutoOverride));
                    SerializeValidations(validation, validationElement);

                    validationsElement.Add(validationElement);
                }

                element.Add(validationsElement);

                return element;
            }
            catch (Exception ex)
            {
                var definition = ExceptionLogger.Try(() => Convert.ToString(node.DiagramContext.ProcessDefinition));
                // Both lookups for the log message go through ExceptionLogger.Try, and the bare
                // throw passes the original exception on to the caller.
                var nodeDescription = ExceptionLogger.Try(() => Convert.ToString(node));

                ExceptionLogger.LogException(ex, "serializing [{0}] on [{1}]", nodeDescription, definition);
                throw;
            }
        }


        private void SerializeValidations(ExpressionProcessValidation validation, XElement validationElement)
        {
            // No Expressions element is written when conditions are null or empty. The reader
            // treats a missing Expressions element as an empty list, so all three cases come back
            // as an empty collection.
            if (validation.Conditions.IsNullOrEmpty())
            {
                return;
            }

            var expressions = new XElement("Expressions");
            // The container is attached before it is filled. Because XElement holds children by
            // reference, the Expression elements added in the loop still appear in the output.
            validationElement.Add(expressions);

            foreach (var condition in validation.Conditions)
            {
                var expression = new XElement("Expression");
                expressions.Add(expression);
                UpdateBooleanExpressionAttributes(expression, condition);
            }
        }



        /// <summary>
        /// Reads the elements under the validation's Expressions child into boolean expressions, in
        /// document order. Descendants includes elements at any depth below Expressions, and each
        /// one is passed to ExtractBooleanExpression.
        /// </summary>
        private IEnumerable<BooleanExpression> DeserializeExpressions(XElement element)
        {
            var conditions = new List<BooleanExpression>();

            var expressions = element.Element("Expressions");
            if (expressions != null)
            {
                foreach (var expressionElement in expressions.Descendants())
                {
                    var expression = ExtractBooleanExpression(expressionElement);
                    conditions.Add(expression);
                }
            }

            return conditions;
        }

        /// <summary>
        /// Builds one ExpressionProcessValidation per Validation element found at any depth under
        /// the given element, in document order. ErrorMessage, Fix, Name, Type, Severity, Suppress
        /// and AutoOverride are read with the Required helpers, while IsOverridable uses
        /// OptionalAttribute with a default of false.
        /// </summary>
        private IEnumerable<ExpressionProcessValidation> DeserializeValidations(XElement element)
        {
            var validations = new List<ExpressionProcessValidation>();

            foreach (var childElement in element.Descendants())
            {
                if (childElement.Name == "Validation")
                {
                    var errorMessageElement = childElement.RequiredElement("ErrorMessage");
                    var messageText = GetCDataValue(errorMessageElement);
                    var messageExpression = ProcessDiagramContext.ParseExpression(messageText);

                    var fixElement = childElement.RequiredElement("Fix");
                    var fixText = GetCDataValue(fixElement);
                    var fixExpression = ProcessDiagramContext.ParseExpression(fixText);

                    var validationName = childElement.RequiredAttribute("Name");
                    var validationType = childElement.RequiredAttribute("Type");
                    var validationSeverity = childElement.RequiredAttribute("Severity");
                    // bool.Parse accepts true or false in any letter case, which matches what
                    // XAttribute writes for a bool. Any other text makes it throw, and the catch
                    // in Deserialize logs and rethrows.
                    var isSuppressed = bool.Parse(childElement.RequiredAttribute("Suppress"));
                    var isOverridable = childElement.OptionalAttribute(nameof(ExpressionProcessValidation.IsOverridable), false);
                    var autoOverride = bool.Parse(childElement.RequiredAttribute(nameof(ExpressionProcessValidation.AutoOverride)));
                    var conditions = DeserializeExpressions(childElement);
                    // The conditions are copied into a new ObservableCollection, so the validation
                    // does not share the list built by DeserializeExpressions.
                    validations.Add(new ExpressionProcessValidation(validationName, messageExpression, fixExpression, validationType, validationSeverity, isSuppressed, isOverridable, autoOverride)
                    {
                        Conditions = new System.Collections.ObjectModel.ObservableCollection<BooleanExpression>(conditions)
                    });
                }
            }

            return validations;
        }
    }
}

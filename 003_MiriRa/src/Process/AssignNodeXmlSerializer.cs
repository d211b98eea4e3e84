using System;
using System.Xml.Linq;
using Renravel.Common;
using MiriRa.BoundedContext;

namespace MiriRa.Process
{
    /// <summary>
    ///     This is a class for xml serialization/deserialization of the assign node.
    /// </summary>
    public class AssignNodeXmlSerializer : ProcessNodeXmlSerializerBase
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="AssignNodeXmlSerializer" /> class.
        /// </summary>
        /// <param name="processDiagramContext">The process diagram context.</param>
        /// <param name="processNodeFactory">The process node factory.</param>
        public AssignNodeXmlSerializer(IProcessDiagramContext processDiagramContext, IProcessNodeFactory processNodeFactory) 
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
            get
            {
                return "AssignNode";
            }
        }

        /// <summary>
        ///     Deserializes an XML with the specified node name.
        /// </summary>
        /// <param name="serializedElement">The serialized element element.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>
        ///     The deserialized assign node.
        /// </returns>
        public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
        {
            try
            {
                var assignNode = ProcessNodeFactory.CreateNode<AssignNode>(ProcessDiagramContext);

                // Descendants("Assignment") finds matching elements at any depth beneath the node
                // element.
                foreach (var assignment in serializedElement.Descendants("Assignment"))
                {
                    var value = assignment.RequiredAttribute("Value");
                    // The Value attribute is required, but an empty value silently drops that
                    // assignment instead of failing the load.
                    if (!string.IsNullOrEmpty(value))
                    {
                        var valueIdentifier = assignment.RequiredAttribute("Name");

                        assignNode.AddAssignmentVariable(valueIdentifier, value);
                    }
                }

                return assignNode;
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
        /// <param name="processNode">The node.</param>
        /// <returns>
        ///     XmlElement that represents the serialized structure of the data contained in the given node.
        /// </returns>
        public override XElement Serialize(IProcessNode processNode)
        {
            try
            {
                var element = new XElement(NodeName);

                var assignNode = (AssignNode)processNode;

                // A node with no assignments serializes to an empty element, which loads back as a
                // node whose list is null.
                if (!assignNode.Assignments.IsNullOrEmpty())
                {
                    foreach (var assignmentItem in assignNode.Assignments)
                    {
                        // Assignments with a null value are not written, so they are lost when the
                        // diagram is saved and reloaded.
                        if (assignmentItem.Value != null)
                        {
                            var assignmentElement = new XElement("Assignment");
                            assignmentElement.SetAttributeValue("Name", assignmentItem.Name);
                            // The value is stored as the text of the expression and parsed again
                            // by AddAssignmentVariable when the diagram is loaded.
                            assignmentElement.SetAttributeValue("Value", Convert.ToString(assignmentItem.Value));
                            element.Add(assignmentElement);
                        }
                    }
                }

                return element;
            }
            catch (Exception ex)
            {
                var definition = ExceptionLogger.Try(() => Convert.ToString(processNode.DiagramContext.ProcessDefinition));

                ExceptionLogger.LogException(ex, "serializing [{0}] on [{1}]", NodeName, definition);
                throw;
            }
        }
    }
}

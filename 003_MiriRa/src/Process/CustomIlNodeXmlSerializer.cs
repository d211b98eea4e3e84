/*
 * Converts custom IL nodes to and from XML made of a Description attribute, a
 * ReferencedModelDefinitions element with one child per reference, and an IL element holding the
 * text as CDATA. Serialize puts a newline before the IL text so it starts on its own line, and
 * Deserialize strips leading blank lines again through TrimIlText. Each reference is written as a
 * ModelID, or else an EntityID, plus an optional ProcessID, and is resolved back through the
 * model, entity and process definition services. Both directions log failures with the process
 * definition and rethrow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
	public class CustomIlNodeXmlSerializer : ProcessNodeXmlSerializerBase
    {
        public override XName NodeName
        {
            get { return "CustomIlNode"; }
        }

		public CustomIlNodeXmlSerializer(IProcessDiagramContext diagramContext, IProcessNodeFactory graphicalNodeFactory)
            : base(diagramContext, graphicalNodeFactory) { }

        public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
        {
            try
            {
                var customIlNode = ProcessNodeFactory.CreateNode<CustomIlNode>(ProcessDiagramContext);
                customIlNode.Description = serializedElement.OptionalAttribute("Description");

                customIlNode.IlText = TrimIlText(GetCDataValue(serializedElement));

                // A missing references element is not tolerated here, and Serialize always writes
                // one, even when the node has no references.
                var referencesElement = serializedElement.RequiredElement("ReferencedModelDefinitions");
                var models = new List<ReferencedModelDefinition>();
                // DescendantNodes walks every nested level, so elements nested below the reference
                // children would also be read as references.
                foreach (var el in referencesElement.DescendantNodes().OfType<XElement>())
                {
                    var entityDef = new ReferencedModelDefinition();
                    var id = el.OptionalAttribute("ModelID");
                    //Is this a model?
                    if (id.IsNotEmpty())
                    {
                        entityDef.ModelDefinition = ModelDefinitionServicesUtil.FindModelById(Identifier.Parse(id));
                    }
                    else //check lef reference
                    {
                        id = el.OptionalAttribute("EntityID");
                        entityDef.ModelDefinition = EntityDefinitionService.Current.FindById(Identifier.Parse(id));

                        string processId = el.OptionalAttribute("ProcessID");
                        if (!string.IsNullOrEmpty(processId))
                        {
                            var procId = Identifier.Parse(processId);
                            var processDef = ProcessDefinitionService.Current.FindById(procId);
                            var lef = entityDef.EntityDefinition;
                            // The process is attached only when the resolved entity definition
                            // lists that process among its process properties; otherwise the
                            // ProcessID is dropped.
                            if (lef != null && lef.ProcessProperties.Any(process => process.ProcessDefinition.Id == procId))
                            {
                                entityDef.ProcessDefinition = processDef;
                            }
                        }
                    }
                    models.Add(entityDef);
                }
                customIlNode.ReferencedModelDefinitions = models;
                return customIlNode;
            }
            catch (Exception ex)
            {
                var processDefinitionName = ExceptionLogger.Try(() => Convert.ToString(ProcessDiagramContext.ProcessDefinition));
                ex.LogException("deserializing [{0}] on process [{1}]", NodeName, processDefinitionName);
                throw;
            }
        }

        public override XElement Serialize(IProcessNode processNode)
        {
            try
            {
                var customIlNode = processNode as CustomIlNode;
                if (customIlNode == null)
                    throw new ArgumentException(string.Format("Node with ID: {0}, is not of the type CustomIlNode", processNode.Id));

                var ilText = new XElement("IL");
                ilText.Add(new XCData(FormatIlText(customIlNode.IlText) ?? string.Empty));

                var referencesElement = new XElement("ReferencedModelDefinitions");
                if (customIlNode.ReferencedModelDefinitions != null)
                {
                    foreach (var definition in customIlNode.ReferencedModelDefinitions)
                    {
                        var el = new XElement("ReferencedModelDefinition");

                        // A model definition takes precedence, so a reference holding both writes
                        // only ModelID and reads back through the model branch. ProcessID is
                        // written either way, but Deserialize reads it only on the EntityID
                        // branch.
                        if (definition.ModelDefinition != null)
                        {
                            el.SetAttributeValue("ModelID", definition.ModelDefinition.Id);
                        }
                        else if (definition.EntityDefinition != null)
                        {
                            el.SetAttributeValue("EntityID", definition.EntityDefinition.Id);
                        }

                        if (definition.ProcessDefinition != null)
                        {
                            el.SetAttributeValue("ProcessID", definition.ProcessDefinition.Id);
                        }

                        referencesElement.Add(el);
                    }
                }

                var element = new XElement(NodeName);
                // A null Description makes SetAttributeValue omit the attribute, which matches the
                // optional read in Deserialize.
                element.SetAttributeValue("Description", customIlNode.Description);
                element.Add(referencesElement);
                element.Add(ilText);
                return element;
            }
            catch (Exception ex)
            {
                var processDefinitionName = ExceptionLogger.Try(() => Convert.ToString(processNode.DiagramContext.ProcessDefinition));
                var nodeName = ExceptionLogger.Try(() => Convert.ToString(processNode));
                ex.LogException("serializing [{0}] on [{1}]", nodeName, processDefinitionName);
                throw;
            }
        }

        /// <summary>
        /// Example: "ldarg.0" becomes Environment.NewLine + "ldarg.0". Null and whitespace-only
        /// text come back as TrimIlText leaves them, with no newline added, and the caller turns
        /// null into an empty CDATA.
        /// </summary>
        private string FormatIlText(string text)
        {
            string result = TrimIlText(text);
            if (!string.IsNullOrWhiteSpace(result))
            {
                result = Environment.NewLine + result;
            }

            return result;
        }

        private string TrimIlText(string text)
        {
            string trimmedText = text;
            if (!string.IsNullOrEmpty(text))
            {
                // The match starts on the first line that holds a non-whitespace character, so
                // earlier blank or whitespace-only lines are cut but that line's indentation
                // stays. Example: "\r\n  \r\n  nop" gives index 6 and the result "  nop". If no
                // line has such a character, the match fails, its Index is 0 and the text is
                // returned unchanged.
                int index = Regex.Match(text, @"(?<=(\r\n)?)[^\r\n]*\S").Index;
                trimmedText = text.Substring(index);
            }

            return trimmedText;
        }
    }
}

using System;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Renravel.Common;
using MiriRa.BoundedContext;

namespace MiriRa.Process
{
    public class CommentNodeXmlSerializer : ProcessNodeXmlSerializerBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CommentNodeXmlSerializer(IProcessDiagramContext processDiagramContext, IProcessNodeFactory processNodeFactory) : base(processDiagramContext, processNodeFactory)
        {
            
        }

        public override XName NodeName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => "CommentNode";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
        {
            try
            {
                var node = ProcessNodeFactory.CreateNode<CommentNode>(ProcessDiagramContext);

                // Without a CDATA section the comment keeps the value the factory gave it.
                if (TryGetCDataValue(serializedElement, out var contents))
                {
                    node.Comment = contents;
                }

                if (node.Comment.IsNotEmpty())
                {
	                node.IsTodo = bool.Parse(serializedElement.RequiredAttribute("Todo"));
                }

                return node;
            }
            catch (Exception exception)
            {
            	var processDefinitionDescription = ExceptionLogger.Try(() => $"{ProcessDiagramContext.ProcessDefinition}");
                ExceptionLogger.LogException(exception, $"deserializing {NodeName} on {processDefinitionDescription}");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override XElement Serialize(IProcessNode processNode)
        {
            try
            {
                CommentNode node = ((CommentNode)processNode);
                var serializedCommentNode = new XElement(NodeName);

                if (node.Comment.IsNotEmpty())
				{
					serializedCommentNode.Add(new XCData(node.Comment));
					// XAttribute writes the bool as "true" or "false", which bool.Parse in
					// Deserialize reads back.
					serializedCommentNode.Add(new XAttribute("Todo", node.IsTodo));
                }

                return serializedCommentNode;
            }
            catch (Exception exception)
            {
	            var processDefinitionDescription = ExceptionLogger.Try(() => $"{ProcessDiagramContext.ProcessDefinition}");
                ExceptionLogger.LogException(exception, $"serializing {NodeName} on {processDefinitionDescription}");
                throw;
            }
        }
    }
}

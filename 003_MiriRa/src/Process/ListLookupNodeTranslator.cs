using System.Diagnostics.CodeAnalysis;

using Renravel.Common.Utility;
using MiriRa.Translation;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;


namespace MiriRa.Process
{
    /// <summary>
    /// A class that translates a lookup node into a list lookup expression.
    /// </summary>
    public class ListLookupNodeTranslator : VariableOriginatingLookupNodeTranslator<ListLookupNode, ListLookupInstructionNode>
    {

        /// <summary>
        /// Gets the variable name of the accessor created for the type used with the lookup.
        /// </summary>
        /// <value>
        /// The variable name.
        /// </value>
        protected override string TypeAccessorVariableName
        {
            // A fixed local name for the accessor variable; it must not collide with any user
            // variable name, since it is defined alongside them.
            get { return "ZZZListLookupAccessorPlaceHolderZZZ"; }
        }

        /// <summary>
        /// Creates an instance of the object.
        /// </summary>
        /// <param name="instructionNodeFactory">The instruction node factory.</param>
        public ListLookupNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
            : base(instructionNodeFactory)
        { }

        /// <summary>
        /// Validates whether the source node is valid.
        /// </summary>
        /// <param name="processNode">The process node.</param>
        protected override void ValidateSourceNode(ListLookupNode processNode)
        {
            // Source is checked before its DataType is read on the list check below, so this order
            // must be kept.
            Guard.State(processNode.Source, source => source == null, "The lookup's source cannot be null.");
            Guard.Null(processNode.TargetVariable, "listLookupNode.TargetVariable");
            // The translator casts Source.DataType to a complex type when creating variables,
            // which requires a list source.
            Guard.State(!processNode.Source.DataType.IsList(), "Lookup's source should be a list type");
        }

        /// <summary>
        /// Creates the instruction node.
        /// </summary>
        /// <param name="lookupNode">The node to create an instruction node for.</param>
        /// <param name="context">The context for translation.</param>
        /// <param name="processNodePath">The process node path.</param>
        /// <returns>
        /// The new instruction node for the process node.
        /// </returns>
        protected override ListLookupInstructionNode CreateInstructionNode(
            ListLookupNode lookupNode, TranslationContext context, ProcessNodePath processNodePath)
        {
            ListLookupInstructionNode instructionNode = base.CreateInstructionNode(lookupNode, context, processNodePath);
            
            // The base class fills the shared lookup settings; only the list source is specific to
            // this node.
            instructionNode.Source = lookupNode.Source;

            return instructionNode;
        }

        /// <summary>
        /// Creates the variables to be target for expressions.
        /// </summary>
        /// <param name="lookupNode">The lookup node.</param>
        /// <param name="context">The context.</param>
        /// <returns>The variable definitions.</returns>
        protected override IVariableDefinitionCollection CreateVariables(ListLookupNode lookupNode, TranslationContext context)
        {
            // The definitions are cloned so the placeholder variable stays local to this lookup
            // and never leaks into the shared context.
            var newVariableDefinitions = (VariableDefinitionCollection)context.VariableContext.VariableDefinitions.Clone();

            // We declare this variable to call upon later when we don't have an actual variable holding a member accessor.
            newVariableDefinitions.DefineVariable(TypeAccessorVariableName,
                    ((IComplexTypeDefinition)lookupNode.Source.DataType).ListItemTypeDefinition,
                    VariableType.Local);

            return newVariableDefinitions;
        }
    }
}

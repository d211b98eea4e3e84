using System;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.Translation;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;

namespace MiriRa.Process
{
	/// <summary>
	/// Translation class for a complex object lookup process node
	/// </summary>
	public class DataLookupNodeTranslator : VariableOriginatingLookupNodeTranslator<DataLookupNode, DataLookupInstructionNode>
	{
        #region Constructor ----------

        /// <summary>
        /// creates an instance of the data lookup node translator class
        /// </summary>
        /// <param name="instructionNodeFactory">instruction node factory</param>
        public DataLookupNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
			: base(instructionNodeFactory)
		{
		}

		#endregion Constructor ----------

		#region Constants

		/// <summary>
		/// The accessor variable gets a fixed name. It is defined as a local in CreateVariables and
		/// returned by TypeAccessorVariableName, so both must use the same constant.
		/// </summary>
		private const string DataLookupAccessorVariableName = "ZZZDataLookupAccessorPlaceHolderZZZ";

		#endregion

		#region Protected Properties

		/// <summary>
		/// Gets the name of the variable that the type accessor is assigned to.
		/// </summary>
		protected override string TypeAccessorVariableName
		{
			get { return DataLookupAccessorVariableName; }
		}

		#endregion

        /// <summary>
        /// Validates the given process node.
        /// </summary>
        /// <param name="processNode">The source node to validate.</param>
        protected override void ValidateSourceNode(DataLookupNode processNode)
        {
            // Throws when the source type is null or has an empty name. The predicate describes
            // the failing state.
            Guard.State(processNode.SourceTypeDefinition, sourceType => (sourceType == null) || sourceType.Name.IsEmpty(), "The data lookup's source type cannot be null.");
            Guard.Null(processNode.TargetVariable, "sourceNode.TargetVariable");
            // Throws when the target variable is null or empty, after the null guard on the line
            // above.
            Guard.State(processNode.TargetVariable, variableId => (variableId == null) || processNode.TargetVariable.IsNullOrEmpty(), "The data lookup's variable id cannot be null.");
        }

        /// <summary>
        /// See base class for details.
        /// </summary>
        protected override DataLookupInstructionNode CreateInstructionNode(DataLookupNode lookupNode, TranslationContext context, ProcessNodePath processNodePath)
		{
			var node = base.CreateInstructionNode(lookupNode, context, processNodePath);

			// The source type may be swapped for a replacement from the operating context. The
			// cast yields null if the replacement is not a complex type.
			var typeDef = lookupNode.SourceTypeDefinition.FindReplacementType(context.OperatingContext) as IComplexTypeDefinition;

			node.Source = typeDef;
			// The page expressions are passed on as they are and are not evaluated during
			// translation.
			node.PageNumber = lookupNode.PageNumber;
			node.PageSize = lookupNode.PageSize;

			return node;
		}

		/// <summary>
		/// See base class for details.
		/// </summary>
		protected override IVariableDefinitionCollection CreateVariables(DataLookupNode lookupNode, TranslationContext context)
		{
			// Uses the same replacement lookup as CreateInstructionNode, so the accessor variable
			// has the same type as the instruction's source.
			var typeDef = lookupNode.SourceTypeDefinition.FindReplacementType(context.OperatingContext) as IComplexTypeDefinition;

			// Works on a clone so that defining the accessor variable does not change the
			// context's own variable definitions.
			var newVars = (VariableDefinitionCollection)context.VariableContext.VariableDefinitions.Clone();

			newVars.DefineVariable(DataLookupAccessorVariableName, typeDef, VariableType.Local);
			
			return newVars;
		}
	}
}

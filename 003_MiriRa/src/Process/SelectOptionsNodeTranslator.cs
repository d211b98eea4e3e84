/*
 * Turns a SelectOptionsNode into a SelectOptionsInstructionNode through the lookup translator
 * base. ValidateSourceNode guards the settings the translation needs. CreateInstructionNode copies
 * the source type, list settings, display and value properties and the select field variable onto
 * the instruction node, then adds three dynamic variables for the option loop. CreateVariables
 * defines a local whose name is the placeholder that TypeAccessorVariableName returns. That local
 * is typed with the source type's replacement for the current operating context.
 */
using System;
using Renravel.Common.Utility;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.Translation;
using MiriRa.View;
using System.Linq;

namespace MiriRa.Process
{
    public class SelectOptionsNodeTranslator : LookupNodeTranslator<SelectOptionsNode, SelectOptionsInstructionNode>
    {     
        protected override string TypeAccessorVariableName
        {
            // This name has to match the one defined in CreateVariables, so the accessor refers to
            // that local.
            get { return "ZZZSelectOptionsLookupAccessorPlaceHolderZZZ"; }
        }

        public SelectOptionsNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
            : base(instructionNodeFactory)
        {    		
    	}

        protected override void ValidateSourceNode(SelectOptionsNode processNode)
        {
            // The predicate flags a source type that is null or whose name is empty.
            Guard.State(processNode.SourceTypeDefinition, source => source == null || source.Name.IsEmpty(), "The select options node source type cannot be null.");
            Guard.Null(processNode.DisplayProperty, "The select options node display property cannot be null.");
            Guard.Null(processNode.SelectFieldVariable, "The select options node select field variable ID cannot be null.");
        }
     
        protected override SelectOptionsInstructionNode CreateInstructionNode(SelectOptionsNode selectOptionsNode, TranslationContext context, ProcessNodePath processNodePath)
        {
            var selectOptionsInstNode = InstructionNodeFactory.CreateNode<SelectOptionsInstructionNode>(selectOptionsNode, processNodePath, context.ScopeRegistry);
            selectOptionsInstNode.Source = selectOptionsNode.SourceTypeDefinition;
            selectOptionsInstNode.IsListSource = selectOptionsNode.IsListSource;
            selectOptionsInstNode.SourceList = selectOptionsNode.SourceList;

            // The display and value properties are assigned only when the source model definition
            // exposes properties; otherwise they are left unset.
            var propertiesProvider = selectOptionsNode.SourceTypeDefinition.ModelDefinition as IPropertiesProviderModelDefinition;
            if (propertiesProvider != null)
            {
                selectOptionsInstNode.DisplayProperty = selectOptionsNode.DisplayProperty;
                // Takes the first property whose Id equals ValuePropertyId, giving the default
                // when none matches.
                selectOptionsInstNode.ValueProperty = propertiesProvider.Properties.FirstOrDefault(property => property.Id == selectOptionsNode.ValuePropertyId);
            }

            // The select field variable is resolved only when the process definition's owner is a
            // view element container.
            if (context.DiagramModel.DiagramContext.ProcessDefinition.Owner is IViewElementContainerDefinition)
            {
                selectOptionsInstNode.SelectFieldVariable = context.VariableContext.FindVariable(selectOptionsNode.SelectFieldVariable);
            }

            var processNodeTranslatorHelper = new ProcessNodeTranslationHelper<SelectOptionsNode>(selectOptionsNode, context, processNodePath);
            // One list variable holds the option source, and two item variables of the source type
            // hold the loop item and the current option.
            selectOptionsInstNode.OptionSourceVariable = processNodeTranslatorHelper.CreateDynamicVariable("OptionSource", new ListTypeDefinition(selectOptionsNode.SourceTypeDefinition));
            selectOptionsInstNode.OptionLoopVariable = processNodeTranslatorHelper.CreateDynamicVariable("CurrentItem", selectOptionsNode.SourceTypeDefinition);
            selectOptionsInstNode.CurrentOptionVariable = processNodeTranslatorHelper.CreateDynamicVariable("CurrentOption", selectOptionsNode.SourceTypeDefinition);
            return selectOptionsInstNode;
        }

        protected override VariableDefinition.IVariableDefinitionCollection CreateVariables(SelectOptionsNode lookupNode, TranslationContext context)
        {
            // The `as` cast leaves sourceType null if the replacement is not a complex type.
            var sourceType = lookupNode.SourceTypeDefinition.FindReplacementType(context.OperatingContext) as IComplexTypeDefinition;
            
            // The placeholder is defined on the clone, not on
            // context.VariableContext.VariableDefinitions itself. The cast to the concrete
            // collection is what makes DefineVariable callable.
            var variables = (VariableDefinition.VariableDefinitionCollection)context.VariableContext.VariableDefinitions.Clone();
            variables.DefineVariable("ZZZSelectOptionsLookupAccessorPlaceHolderZZZ", sourceType, MiriRa.VariableDefinition.VariableType.Local);
            return variables;
        }
    }
}

/*
 * Adapts a view element definition to the type-definition system, resolving the definition by Id
 * from ViewElementDefinitionService on each access. Classification, HasMembers and
 * ProcessDefinitions are read from that definition. CreateComplexType builds the element's complex
 * type by setting its base type and running a visitor over each managed property. The nested
 * visitor rejects child entity properties, so an element carrying one cannot be turned into a
 * type.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.TypeDefinition;


namespace MiriRa.View
{

	public class ViewElementTypeDefinitionAdapter : TypeDefinitionAdapter, IProcessDefinitionContainer
	{
		public override TypeDefinitionClassification Classification
		{
			get
			{
				// Flags accumulate: a system element that is also auto-referenced yields
				// ViewElement | BuiltIn | NotTracked, while a plain element is just ViewElement.
				var result = TypeDefinitionClassification.ViewElement;

				if (ViewElementDefinition.IsSystemElement)
				{
					result = result | TypeDefinitionClassification.BuiltIn;
				}

				if (ViewElementDefinition.IsAutoReferenced)
				{
					result = result | TypeDefinitionClassification.NotTracked;
				}

				return result;
			}
		}

		public override bool HasMembers
		{
			get { return ViewElementDefinition.Properties.ManagedProperties.Any(); }
		}

		public override IModelDefinition ModelDefinition
		{
			// Looked up anew on every access rather than cached; the private ViewElementDefinition
			// casts this result to IViewElementDefinition.
			get { return ViewElementDefinitionService.Current.FindById(Id); }
		}

		private IViewElementDefinition ViewElementDefinition
		{
			get { return (IViewElementDefinition)ModelDefinition; }
		}

		public ViewElementTypeDefinitionAdapter(Identifier modelId, IOperatingContext operatingContext)
			: base(modelId, operatingContext)
		{}

		public override object Clone()
		{
			try
			{
				// The clone carries only Id, the operating context and IsClone, so its model is
				// looked up again through the service.
				return new ViewElementTypeDefinitionAdapter(Id, OperatingContext) { IsClone = true };
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "cloning type [{0}]", this);
				throw;
			}
		}

		protected override IComplexTypeDefinition CreateComplexType(IModelDefinition modelDefinition, IOperatingContext operatingContext)
		{
			var result = new ComplexTypeDefinition(modelDefinition);
			var viewElementDefinition = (IViewElementDefinition) modelDefinition;

			// Without BasedOn the type gets no base type.
			if (viewElementDefinition.BasedOn != null)
			{
				result.BaseTypeDefinition = TypeDefinitionService.Current.FindById(viewElementDefinition.BasedOn.Id);
			}

			var visitor = new ViewElementEntityPropertyVisitor(result, operatingContext);

			foreach (var entityDefinitionProperty in viewElementDefinition.Properties.ManagedProperties)
			{
				entityDefinitionProperty.Accept(visitor);
			}

			return result;
		}

		private class ViewElementEntityPropertyVisitor : TypeTranslatorEntityPropertyVisitor
		{
			public ViewElementEntityPropertyVisitor(ComplexTypeDefinition typeDefinition, IOperatingContext operatingContext) : base(typeDefinition, operatingContext)
			{}

			public override void Visit(ChildEntityDefinitionProperty property)
			{
				try
				{
					// The exception is logged and rethrown, so it aborts CreateComplexType for the
					// whole element.
					throw new NotSupportedException();
				}
				catch (Exception ex)
				{
					ExceptionLogger.LogException(ex, "visiting child entity property [{0}]", property);
					throw;
				}
			}
		}

		public IEnumerable<IProcessDefinition> ProcessDefinitions
		{
			// For each process property the overriding definition is used when IsOverridden is
			// set, otherwise its own; the projection is lazy and rereads the definition each time
			// it is enumerated.
			get { return ViewElementDefinition.ProcessProperties.Select(property => property.IsOverridden ? property.OverriddenProcessDefinition : property.ProcessDefinition); }
		}
	}
}

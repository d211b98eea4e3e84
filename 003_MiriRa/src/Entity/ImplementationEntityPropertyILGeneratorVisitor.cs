using MiriRa.Entity;
using System.Linq;
using MiriRa.BoundedContext;
using MiriRa.TypeDefinition;
using MiriRa.Translation;

namespace MiriRa.Entity
{
	public class ImplementationEntityPropertyILGeneratorVisitor : EntityPropertyILGeneratorVisitor
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public ImplementationEntityPropertyILGeneratorVisitor(
			EntityILTextWriter textWriter, IOperatingContext operatingContext)
			: base(textWriter, operatingContext)
		{
		}

		/// <summary>
		/// Identifies whether or not the entity definition property provided is a root. In the context of an implementation
		/// entity, a root entity property is the once that exists in the top level entity. Any entity property
		/// lower in the derivation tree is not a root.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override bool IsRootDefinitionOfProperty(EntityDefinitionProperty property)
		{
			// A property with no source property is always a root. Otherwise it is a root when its
			// topmost source belongs to an owner with the same name, so properties on entities
			// replaced under the same name still count as roots.
			if (property.SourceProperty == null)
				return true;

			var topMost = property.FindRootProperty();

			if (topMost != null && topMost.Owner.Name == property.Owner.Name)
				return true;

			return false;
		}

		/// <summary>
		/// Identifies whether or not the entity property's type has been changed from the root.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override bool IsPropertyChangeApplicable(
			EntityDefinitionProperty entityDefinitionProperty)
		{
			if (entityDefinitionProperty.SourceProperty == null)
				return false;

			// If the logical source cannot be found, no change is reported and the original type
			// is not compared.
			var entityPropertyDefinition
				= TranslationModelManagementService.Current.FindLogicalSourceProperty(entityDefinitionProperty);

			if (entityPropertyDefinition == null) return false;

			var originalEntityDefinitionProperty =
                entityPropertyDefinition.Owner.FindReplacementEntity(OperatingContext).Properties[entityPropertyDefinition.Id];

            var originalPropertyTypeValue =
                TypeDefinitionService.Current.FindById(originalEntityDefinitionProperty.PropertyTypeId)
                    .FindReplacementType(OperatingContext);

            var derivedPropertyTypeValue =
                TypeDefinitionService.Current.FindById(entityDefinitionProperty.PropertyTypeId).FindReplacementType(OperatingContext);

			// Both types are resolved through their replacements before the comparison, so a type
			// that was only replaced in this context is not treated as changed.
			return !Equals(derivedPropertyTypeValue, originalPropertyTypeValue);
		}

		/// <summary>
		/// Identifies whether or not the process entity property's type has been changed from the source.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override bool IsPropertyChangeApplicable(ProcessEntityDefinitionProperty processProperty)
		{
			if (processProperty.SourceProperty == null)
				return false;

			var reconstitutedEntity = processProperty.Owner.FindReplacementEntity(OperatingContext);

			// Only ancestors sharing this entity's name are checked, so a change applies only when
			// one of those ancestors overrides the process property locally.
			return EntityDefinitionService.Current.FindAncestorGraph(reconstitutedEntity)
				.Where(currentAncestor => currentAncestor.Name == reconstitutedEntity.Name)
				.Any(currentAncestor =>
				{
					var ancestorProperty = currentAncestor.ProcessProperties[processProperty.Name];

					return ancestorProperty != null && ancestorProperty.IsLocallyOverridden;
				});
		}
	}
}

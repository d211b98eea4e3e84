/*
 * Keeps an entity definition's optional collection of enumeration entries alongside the properties
 * it inherits. A collection is created with a key through CreateEnumerationEntryCollection,
 * replaced or cleared through the EnumerationEntries setter, or rebuilt from another definition
 * during a model update, which copies each source entry into this definition with
 * EnumerationEntry.CopyTo. Each mutating path passes IsImmutable to a guard whose message forbids
 * changing an immutable entity. The model update therefore lowers immutability before copying
 * entries and raises it again afterwards.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.TypeDefinition;

namespace MiriRa.Enumeration
{
	public class EnumerationEntityDefinition : EntityDefinition, 
		IEnumerationEntityDefinition
	{
		/// <summary>
		/// Null until a collection is created or assigned; HasEnumerationEntries and
		/// IsDifferentFromParent treat null like an empty collection.
		/// </summary>
		private EnumerationEntryCollection m_enumerationEntries;

		public override EnumerationEntryCollection EnumerationEntries
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.m_enumerationEntries;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				EnumerationEntityDefinition variable = this;
				// An equal value returns early, so reassigning the same collection neither reaches
				// the immutability guard nor raises PropertyChanged.
				if (Equals(this.m_enumerationEntries, value))
					return;
				Renravel.Common.Utility.Guard.State(this.IsImmutable, () => "Cannot modify an immutable entity: " + this?.ToString());
				this.m_enumerationEntries = value;
				variable.OnPropertyChanged(new PropertyChangedEventArgs(nameof(EnumerationEntries)));
			}
		}

		public override bool HasEnumerationEntries
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.EnumerationEntries != null && this.EnumerationEntries.Any<EnumerationEntry>();
			}
		}

		public override bool IsDifferentFromParent
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// A definition that is not derived always counts as different. A derived one
				// differs when any property is a local implementation or its name differs from
				// BasedOn's. Otherwise only entries that were not merged make it differ: three
				// entries that all have MergedFrom set give false, while one unmerged entry gives
				// true.
				if (!this.IsDerived)
					return true;
				if (!this.Properties.Any<EntityDefinitionProperty>(property => property.IsLocalImplementation) && !(this.Name != this.BasedOn.Name))
					return this.EnumerationEntries != null && this.EnumerationEntries.Any<EnumerationEntry>(enumerationEntry => !enumerationEntry.IsMerged);
				return true;
			}
		}

		public override bool IsImmutable
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return base.IsImmutable;
			}
		}

		public SimpleEntityDefinitionProperty EnumerationProperty
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Returns null when no simple property has an enumeration indicator data type;
				// when several do, the first in collection order is returned.
				return this.Properties.SimpleProperties.FirstOrDefault<SimpleEntityDefinitionProperty>(property => property.DataType is EnumerationIndicatorTypeDefinition);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public EnumerationEntityDefinition(string name, LibraryDco libraryDco)
			: base(name, libraryDco)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public EnumerationEntityDefinition(Identifier identifier, LibraryDco libraryDco)
			: this(null, identifier, libraryDco)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public EnumerationEntityDefinition(string name, Identifier identifier, LibraryDco libraryDco)
			: this(name, identifier, libraryDco, null)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public EnumerationEntityDefinition(string name, Identifier identifier, LibraryDco libraryDco, NamespaceInfo entityNamespace)
			: base(name, identifier, libraryDco, entityNamespace)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual void ClearEnumerationEntries()
		{
			try
			{
				Renravel.Common.Utility.Guard.State(this.IsImmutable, () => "Cannot modify an immutable entity: " + this?.ToString());
				this.EnumerationEntries = null;
			}
			catch (System.Exception ex)
			{
				Renravel.Common.ExceptionLogger.LogException(ex, "clearing enumeration entries on entity [{0}]", this);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual EnumerationEntryCollection CreateEnumerationEntryCollection(string key)
		{
			try
			{
				Renravel.Common.Utility.Guard.State(this.IsImmutable, () => "Cannot modify an immutable entity: " + this?.ToString());
				Renravel.Common.Utility.Guard.EmptyArgument(key, nameof(key));
				// Writes the field directly instead of using the setter, so any existing
				// collection is replaced without a PropertyChanged notification.
				this.m_enumerationEntries = new EnumerationEntryCollection(this, key);
				return this.m_enumerationEntries;
			}
			catch (System.Exception ex)
			{
				Renravel.Common.ExceptionLogger.LogException(ex, "creating enumeration entry collection for property [{0}] on entity [{1}]", key, this);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void PerformModelSpecificUpdateFrom(IEntityDefinition sourceModelDefinition, IOperatingContext operatingContext)
		{
			try
			{
				Renravel.Common.Utility.Guard.State(this.IsClone, "Cannot update a cloned entity.");
				base.PerformModelSpecificUpdateFrom(sourceModelDefinition, operatingContext);
				// Lowered because the EnumerationEntries setter used in
				// UpdateEnumerationEntriesFrom passes IsImmutable to its guard. If copying throws,
				// the catch logs and rethrows and IsImmutable stays false.
				this.IsImmutable = false;
				this.UpdateEnumerationEntriesFrom(sourceModelDefinition);
				this.IsImmutable = true;
			}
			catch (System.Exception ex)
			{
				Renravel.Common.ExceptionLogger.LogException(ex, "updating entity [{0}] from entity [{1}]", this, sourceModelDefinition);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void UpdateEnumerationEntriesFrom(IEntityDefinition sourceEntityDefinition)
		{
			// Builds a fresh collection under the source's key, so each copied entry is owned by
			// this definition. Copies keep the source's Id and MergedFrom and take this
			// definition's current IsImmutable. A source without entries leaves null here.
			if (sourceEntityDefinition.HasEnumerationEntries)
			{
				this.EnumerationEntries = new EnumerationEntryCollection(this, sourceEntityDefinition.EnumerationEntries.Key);
				foreach (EnumerationEntry enumerationEntry in sourceEntityDefinition.EnumerationEntries)
					this.EnumerationEntries.Add(enumerationEntry.CopyTo(this));
			}
			else
				this.EnumerationEntries = null;
		}
	}
}

/*
 * Holds an entity property typed by a single ITypeDefinition. Assignment through DataType skips
 * equal values, stores the value via SetDataType and then announces every property that depends on
 * it. Candidate types come from the source property's type and its descendants, or else from all
 * declarable types. Overrides replace the data type through the same setter. Accept sends the
 * visitor to its simple-property overload.
 */
using System.Linq.Expressions;
using System;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.TypeDefinition;

namespace MiriRa.Entity
{
	public class SimpleEntityDefinitionProperty : EntityDefinitionProperty
	{
		private void RaisePropertyChanged(Expression<Func<SimpleEntityDefinitionProperty, object>> propertyExpression)
		{
		    OnPropertyChanged(PropertyUtil.GetNameFor(propertyExpression));
		}

		private ITypeDefinition dataType;

		public override Identifier PropertyTypeId
		{
			// A missing data type gives a null type id, not an exception.
			get { return DataType == null ? null : DataType.Id; }
		}

		public override bool SupportsDataEntry
		{
			get
			{
				// Data entry is off when there is no type or when the inner type is secured text.
				if(DataType == null ||
				   DataType.InnerTypeDefinition is SecuredTextTypeDefinition)
				{
					return false;
				}
				return true;
			}
		}

		public ITypeDefinition DataType
		{
			get { return this.dataType; }
			set
			{
				// Returning on an equal value also skips the guards in SetDataType, and no
				// notifications are raised.
				if(Equals(this.dataType, value))
				{
					return;
				}

				SetDataType(value);

				// Notifications follow the store, so listeners read the new value.
				RaisePropertyChanged(x => x.IsOverridden);
				RaisePropertyChanged(x => x.IsLocalImplementation);
				RaisePropertyChanged(x => x.PropertyTypeId);
				RaisePropertyChanged(x => x.SupportsDataEntry);
				RaisePropertyChanged(x => x.DataType);
			}
		}

		/// <summary>
		/// Assigns the field without notifications. Callers that need change events go through
		/// DataType.
		/// </summary>
		public void SetDataType(ITypeDefinition value)
		{
			Guard.State(IsImmutable, "Cannot modify an immutable entity property.");
			Guard.State(IsReadOnly, "Cannot set DataType on property " + Name + "; property is read-only.");

			this.dataType = value;
		}

		internal SimpleEntityDefinitionProperty(string name, Identifier identifier, IEntityDefinition owner, ITypeDefinition dataType, bool isOptional)
			: base(name, identifier, owner, isOptional)
		{
			// The constructor sets the field directly, with no guards and no notifications.
			this.dataType = dataType;
		}
		public System.Collections.Generic.IEnumerable<ITypeDefinition> DetermineSuitableDataTypes(IOperatingContext operatingContext)
		{
			try
			{
				if(SourceProperty != null)
				{
					var target = TypeDefinitionService.Current.FindById(SourceProperty.PropertyTypeId);
					target = target.IsList() ? target.InnerTypeDefinition : target;
					// Example: a source typed as a list of X gives X's descendants plus X itself.
					// Union drops duplicates, and the result is filtered to the operating context.
					return TypeDefinitionService.Current.FindDescendantGraph(target, operatingContext).Union(new System.Collections.Generic.List<ITypeDefinition> { target }).InContext(operatingContext);
				} 
				else
				{
					// Without a source property, any declarable type can be chosen except the
					// owner entity.
					return TypeDefinitionService.Current.RetrieveDeclarableDataTypes(operatingContext)
						.Where(o => !o.Equals(Owner));
				}
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "determining suitable data types");
				throw;
			}
		}

		public System.Collections.Generic.IEnumerable<ITypeDefinition> RetrieveListEnabledDataTypes(IOperatingContext operatingContext)
		{
			try
				{
					// Same candidates as above, with built-in types removed.
					return DetermineSuitableDataTypes(operatingContext).Where(item => !item.IsBuiltIn());
				}
				catch(Exception ex)
				{
					ExceptionLogger.LogException(ex, "retrieving list enabled data types");
					throw;
				}
			}

		public override void ApplyOverride(OverrideMapping overrideMapping)
		{
			try
			{
				// The immutability check runs before the setter, which repeats it in SetDataType
				// and also checks read-only.
				Guard.State(IsImmutable, "Cannot modify an immutable entity property.");

				// The mapping's ToId is resolved to a type definition, and the setter then raises
				// change events.
				DataType = TypeDefinitionService.Current.FindById(overrideMapping.ToId);
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "applying override mapping [{0}]", overrideMapping);
				throw;
			}
		}

		public void ApplyOverride(ITypeDefinition overrideTypeDefinition)
		{
			try
			{
				Guard.State(IsImmutable, "Cannot modify an immutable entity property.");

				DataType = overrideTypeDefinition;
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "applying override");
				throw;
			}
		}

		public override void Accept(IEntityDefinitionPropertyVisitor visitor)
		{
			try
			{
				// Double dispatch: selects the visitor's SimpleEntityDefinitionProperty overload.
				visitor.Visit(this);
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "processing property [{0}]", this);
				throw;
			}
		}
	}
}

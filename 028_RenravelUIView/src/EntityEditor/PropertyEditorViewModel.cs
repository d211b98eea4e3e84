/*
 * Backs a dialog that creates or edits one property on a model definition, holding the dialog's
 * field values and writing them back when the user confirms. Assigning Property copies an existing
 * property into the editable fields, while leaving it null means a new property is added on
 * commit. Setters chain into each other: choosing a data type or toggling the list flag recomputes
 * EffectiveDataType, and several setters re-evaluate whether OK can run. On commit,
 * PerformCommitChanges either adds a simple, data-transfer or child-entity property, or updates
 * the loaded one, replacing it when its kind changed. It then publishes a PropertyUpdatedEvent
 * with the before and after values.
 */
#region Using Directives

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Events;
using Renravel.Infrastructure;
using MiriRa;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using JetBrains.Annotations;
using Renravel.Infrastructure.UserInterface;

#endregion

namespace Renravel.UI.View.EntityEditor
{
	/// <summary>
	/// Validation reads ModelDefinition.Properties with no null check once Name is non-empty and a
	/// type or child is chosen, so ModelDefinition is expected to be assigned before then.
	/// </summary>
	public abstract class PropertyEditorViewModel<TModelDefinition> : DataEditorViewModel, IPropertyEditorViewModel<TModelDefinition>
		where TModelDefinition : class, IPropertiesProviderModelDefinition
	{
		private IEntityDefinition m_ChildEntityDefinition;
		private ObservableCollection<ITypeDefinition> m_DataTypes;
		private bool m_IsList;
		private bool m_IsRelationship;
		private TModelDefinition m_ModelDefinition;
		private ObservableCollection<IEntityDefinition> m_EntityDefinitions;
		private string m_Name;
		private EntityDefinitionProperty m_Property;
		private ITypeDefinition m_SelectedDataType;
		private bool m_IsInherited;
		private bool m_IsRequired;
		private string m_ContractName;
		private string m_ContractType;
		private string m_DefaultValue;
		private bool m_IsMerged;
		/// <summary>
		/// Derived value, never set from outside: SelectedDataType itself, or SelectedDataType
		/// wrapped in a ListTypeDefinition when IsList is true. This is the type written to simple
		/// and data-transfer properties.
		/// </summary>
		private ITypeDefinition m_EffectiveDataType;
		private bool m_IsEnumerationIndicator;


		public abstract bool AllowRelationships { get; }


		/// <summary>
		/// Called after ModelDefinition or IsList changes and at the end of loading a Property, so
		/// the subclass can bring its type choices in line with the new state.
		/// </summary>
		protected abstract void SynchronizeDataTypes ();


		[MethodImpl (MethodImplOptions.NoInlining)]
		public PropertyEditorViewModel ([NotNull] IPropertyEditorView view) : base (view)
		{
		}


		/// <summary>
		/// Hook run right after SynchronizeDataTypes whenever a different model definition is
		/// assigned; empty here.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		protected virtual void OnModelDefinitionChanged ()
		{
		}


		/// <summary>
		/// OK is enabled only when four checks pass in order: a non-empty Name; a chosen target for
		/// the current mode (a child entity for relationships, a data type otherwise); no other
		/// property on the model using the same name; and no circular relationship. The duplicate
		/// check skips Property itself, so keeping an edited property's current name passes.
		/// Example: editing Id on a model that also has Name, typing Name fails the third check.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		protected override bool CanExecuteOkCommand ()
		{
			if (Name.IsNotEmpty ())
			{
				if (IsRelationship && ChildEntityDefinition != null || !IsRelationship && SelectedDataType != null)
				{
					if (ModelDefinition.Properties.Any (o => o != Property && o.Name == Name) == false)
					{
						if (!CircularRelationshipExists ())
						{
							return true;
						}
					}
				}
			}

			return false;
		}


		/// <summary>
		/// Adds to the model's collection immediately. IsRequired is inverted because the
		/// collection takes an optional flag. The method is virtual, so subclasses can create the
		/// property differently.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		protected virtual SimpleEntityDefinitionProperty CreateSimpleProperty ()
		{
			return ModelDefinition.Properties.AddSimpleProperty (Name, EffectiveDataType, !IsRequired);
		}


		/// <summary>
		/// Same pattern as CreateSimpleProperty, with the contract name and type passed through as
		/// they stand, null included.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		protected virtual EntityDefinitionProperty CreateDataTransferProperty ()
		{
			return ModelDefinition.Properties.AddDataTransferProperty (Name, ContractName, ContractType, EffectiveDataType, !IsRequired);
		}


		/// <summary>
		/// Does nothing without a model definition. A null Property means a new property is added;
		/// otherwise the loaded one is edited.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		protected override void PerformCommitChanges ()
		{
			if (ModelDefinition != null)
			{
				if (Property == null)
				{
					AddNewProperty ();
				}
				else
				{
					UpdateExistingProperty ();
				}
			}
		}


		/// <summary>
		/// The kind of property is picked by IsRelationship first, then by IsDataTransfer. The
		/// event carries null as the previous value with PropertyChangeType.Add, so listeners can
		/// tell an addition from an edit. SetDefaultValue is not called on this path.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		protected void AddNewProperty ()
		{
			EntityDefinitionProperty newProperty;

			if (IsRelationship == false)
			{
				if (!IsDataTransfer)
				{
					newProperty = CreateSimpleProperty ();
				}
				else
				{
					newProperty = CreateDataTransferProperty ();
				}
			}
			else
			{
				newProperty = ModelDefinition.Properties.AddChildEntityProperty (Name, ChildEntityDefinition, IsList);
			}

			PropertyUpdatedEvent.PublishEvent (new PropertyUpdatedEventData (ModelDefinition.Id, null, newProperty, PropertyChangeType.Add));
		}


		[MethodImpl (MethodImplOptions.NoInlining)]
		protected void UpdateExistingProperty ()
		{
			EntityDefinitionProperty updatedProperty;

			// Snapshot taken before any change, so the event can report the prior state.
			var existingProperty = Property.Clone ();
			// Renamed on the current object first. If the kind-specific update replaces the
			// property, the replacement is created from Name anyway.
			Property.Name = Name;

			if (IsRelationship == false)
			{
				if (IsDataTransfer)
				{
					updatedProperty = UpdateDataTransferProperty ();
				}
				else
				{
					updatedProperty = UpdateSimpleProperty ();
				}
			}
			else
			{
				updatedProperty = UpdateChildProperty ();
			}

			// Runs after the kind-specific update. It is a subclass hook and does nothing in this
			// class.
			SetDefaultValue ();

			PropertyUpdatedEvent.PublishEvent (new PropertyUpdatedEventData (ModelDefinition.Id, existingProperty, updatedProperty, PropertyChangeType.Edit));
		}


		/// <summary>
		/// IsOptional is set on the current object first; a replacement gets its own flag from the
		/// add call. If the property is already a data-transfer property, it is changed in place,
		/// and its data type is assigned only when it differs. Otherwise the old property is
		/// removed and a new data-transfer property is added from the dialog's values.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		protected EntityDefinitionProperty UpdateDataTransferProperty ()
		{
			Property.IsOptional = !IsRequired;

			if (Property is DataTransferEntityDefinitionProperty dataTransferEntityDefinitionProperty)
			{
				if (!dataTransferEntityDefinitionProperty.DataType.Equals (EffectiveDataType))
				{
					dataTransferEntityDefinitionProperty.DataType = EffectiveDataType;
				}

				dataTransferEntityDefinitionProperty.ContractName = ContractName;
				dataTransferEntityDefinitionProperty.ContractType = ContractType;

				return dataTransferEntityDefinitionProperty;
			}
			else
			{
				ModelDefinition.Properties.RemoveManagedProperty (Property);
				return ModelDefinition.Properties.AddDataTransferProperty (Name, ContractName, ContractType, EffectiveDataType, !IsRequired);
			}
		}


		/// <summary>
		/// An existing child-entity property keeps its identity and only gets a new target and list
		/// flag. Any other kind is removed and replaced. No optional flag is written on this path.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		protected EntityDefinitionProperty UpdateChildProperty ()
		{
			if (Property is ChildEntityDefinitionProperty childEntityDefinitionProperty)
			{
				childEntityDefinitionProperty.ChildEntityDefinition = ChildEntityDefinition;
				childEntityDefinitionProperty.IsList = IsList;

				return childEntityDefinitionProperty;
			}
			else
			{
				ModelDefinition.Properties.RemoveManagedProperty (Property);
				return ModelDefinition.Properties.AddChildEntityProperty (Name, ChildEntityDefinition, IsList);
			}
		}


		/// <summary>
		/// Same in-place-or-replace pattern as UpdateDataTransferProperty, without the contract
		/// fields.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		protected EntityDefinitionProperty UpdateSimpleProperty ()
		{
			Property.IsOptional = !IsRequired;

			if (Property is SimpleEntityDefinitionProperty simpleEntityDefinitionProperty)
			{
				if (!simpleEntityDefinitionProperty.DataType.Equals (EffectiveDataType))
				{
					simpleEntityDefinitionProperty.DataType = EffectiveDataType;
				}

				return simpleEntityDefinitionProperty;
			}
			else
			{
				ModelDefinition.Properties.RemoveManagedProperty (Property);
				return ModelDefinition.Properties.AddSimpleProperty (Name, EffectiveDataType, !IsRequired);
			}
		}


		/// <summary>
		/// Subclass hook called while loading a Property, after the common flags are copied and
		/// before the kind-specific fields; empty here.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		protected virtual void GetDefaultValue ()
		{
		}


		/// <summary>
		/// Subclass hook called only when an existing property is updated, not when a new one is
		/// added.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		protected virtual void SetDefaultValue ()
		{
		}


		/// <summary>
		/// Called at the end of loading a Property and whenever IsList changes; empty here.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		protected virtual void PopulateRelationshipOptions ()
		{
		}


		/// <summary>
		/// Checked only for models of ModelType.Code; other model types always pass. The service's
		/// nearest matching child property for this model, found within OperatingContext, is traced
		/// to its root property. A match is reported when that root's owner has the name being
		/// entered. The cast throws InvalidCastException if the model definition is not an
		/// IEntityDefinition.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		private bool CircularRelationshipExists ()
		{
			if (ModelDefinition.ModelType == ModelType.Code)
			{
				var nearestMatchingChildProperty = EntityDefinitionService.Current.FindNearestMatchingChildProperty ((IEntityDefinition)ModelDefinition, OperatingContext);

				if (nearestMatchingChildProperty != null)
				{
					if (nearestMatchingChildProperty.FindRootProperty ().Owner.Name == Name)
					{
						return true;
					}
				}
			}

			return false;
		}


		/// <summary>
		/// Assigning through the public setters fires their side effects, so order matters. In each
		/// branch, IsList is set before SelectedDataType, so EffectiveDataType ends up built from
		/// the element type plus the list flag. Example: a property typed as a list of String shows
		/// String with IsList checked.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		private void UpdateControlsFromProperty ()
		{
			Name = m_Property.Name;
			IsRequired = !m_Property.IsOptional;
			IsInherited = m_Property.IsInherited;
			IsMerged = m_Property.IsMerged;
			GetDefaultValue ();

			if (m_Property is SimpleEntityDefinitionProperty simpleEntityDefinitionProperty)
			{
				IsList = simpleEntityDefinitionProperty.DataType.IsList ();
				SelectedDataType = IsList ? simpleEntityDefinitionProperty.DataType.InnerTypeDefinition : simpleEntityDefinitionProperty.DataType;
				// Leaving relationship mode also clears ChildEntityDefinition through that setter.
				IsRelationship = false;

				// IsEnumerationIndicator is only ever set to true here, never cleared.
				if (simpleEntityDefinitionProperty.DataType is EnumerationIndicatorTypeDefinition)
				{
					IsEnumerationIndicator = true;
				}
			}
			else if (m_Property is ChildEntityDefinitionProperty childEntityDefinitionProperty)
			{
				IsList = childEntityDefinitionProperty.IsList;
				// Setting IsRelationship to true also clears SelectedDataType and resets
				// IsRequired to false, overriding the value copied above.
				IsRelationship = true;
				ChildEntityDefinition = childEntityDefinitionProperty.ChildEntityDefinition;

				// The referenced child definition is added to the choices when the list is already
				// populated but lacks it, so the selection has an entry to match. An empty list is
				// left untouched.
				if (EntityDefinitions.IsNotEmpty () && !EntityDefinitions.Contains (ChildEntityDefinition))
				{
					EntityDefinitions.Add (ChildEntityDefinition);
				}
			}
			else if (m_Property is DataTransferEntityDefinitionProperty dataTransferEntityDefinitionProperty)
			{
				ContractName = dataTransferEntityDefinitionProperty.ContractName;
				ContractType = dataTransferEntityDefinitionProperty.ContractType;
				IsList = dataTransferEntityDefinitionProperty.DataType.IsList ();
				SelectedDataType = IsList ? dataTransferEntityDefinitionProperty.DataType.InnerTypeDefinition : dataTransferEntityDefinitionProperty.DataType;
				IsRelationship = false;
			}

			// Both hooks run once here, after every field has been filled.
			SynchronizeDataTypes ();
			PopulateRelationshipOptions ();
		}


		/// <summary>
		/// With no selected type, the previous EffectiveDataType is kept rather than cleared. A new
		/// ListTypeDefinition is made on each call, so the setter's Equals check decides whether
		/// listeners see a change.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		private void UpdateEffectiveDataType ()
		{
			if (SelectedDataType != null)
			{
				ITypeDefinition effectiveDataType;

				if (!IsList)
				{
					effectiveDataType = SelectedDataType;
				}
				else
				{
					effectiveDataType = new ListTypeDefinition (SelectedDataType);
				}

				EffectiveDataType = effectiveDataType;
			}
		}


		#region Properties

		/// <summary>
		/// Capability flags that a subclass overrides; all of them default to false. IsDataTransfer
		/// needs both contract flags to be true.
		/// </summary>
		public virtual bool SupportsDefaultValue
		{
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return false; }
		}


		public virtual bool SupportsContractName
		{
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return false; }
		}


		public virtual bool SupportsContractType
		{
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return false; }
		}


		/// <summary>
		/// Skips the same or an equal value. On a real change it notifies first, then lets the
		/// subclass resync its data types and react through OnModelDefinitionChanged.
		/// </summary>
		[NotNull]
		public virtual TModelDefinition ModelDefinition
		{
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return m_ModelDefinition; }
			[MethodImpl (MethodImplOptions.NoInlining)]
			[param : NotNull]
			set
			{
				if (ReferenceEquals (m_ModelDefinition, value))
				{
					return;
				}

				if (Equals (m_ModelDefinition, value))
				{
					return;
				}

				OnPropertyChanging (nameof (ModelDefinition));
				m_ModelDefinition = value;
				OnPropertyChanged (nameof (ModelDefinition));
				SynchronizeDataTypes ();
				OnModelDefinitionChanged ();
			}
		}


		/// <summary>
		/// Toggling the flag rebuilds EffectiveDataType, wrapping or unwrapping the selected type,
		/// and then asks the subclass to resync its type and relationship choices.
		/// </summary>
		public bool IsList
		{
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return m_IsList; }
			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				if (m_IsList == value)
				{
					return;
				}

				if (m_IsList == value)
				{
					return;
				}

				OnPropertyChanging (nameof (IsList));
				m_IsList = value;
				OnPropertyChanged (nameof (IsList));
				UpdateEffectiveDataType ();
				SynchronizeDataTypes ();
				PopulateRelationshipOptions ();
			}
		}


		/// <summary>
		/// Stays null for a new property. Assigning a different non-null property copies it into
		/// the editable fields.
		/// </summary>
		[CanBeNull]
		public EntityDefinitionProperty Property
		{
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return m_Property; }
			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				if (ReferenceEquals (m_Property, value))
				{
					return;
				}

				if (Equals (m_Property, value))
				{
					return;
				}

				OnPropertyChanging (nameof (Property));
				m_Property = value;
				OnPropertyChanged (nameof (Property));
				UpdateControlsFromProperty ();
			}
		}


		public bool IsInherited
		{
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return m_IsInherited; }
			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				if (m_IsInherited == value)
				{
					return;
				}

				if (m_IsInherited == value)
				{
					return;
				}

				OnPropertyChanging (nameof (IsInherited));
				m_IsInherited = value;
				OnPropertyChanged (nameof (IsInherited));
			}
		}


		/// <summary>
		/// Recomputes EffectiveDataType and re-evaluates OK, since non-relationship properties need
		/// a type.
		/// </summary>
		public ITypeDefinition SelectedDataType
		{
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return m_SelectedDataType; }
			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				if (ReferenceEquals (m_SelectedDataType, value))
				{
					return;
				}

				if (Equals (m_SelectedDataType, value))
				{
					return;
				}

				OnPropertyChanging (nameof (SelectedDataType));
				m_SelectedDataType = value;
				OnPropertyChanged (nameof (SelectedDataType));
				UpdateEffectiveDataType ();
				OkButtonCommand.RaiseCanExecuteChanged ();
			}
		}


		/// <summary>
		/// Created lazily on first read, so it is never null.
		/// </summary>
		public ObservableCollection<ITypeDefinition> DataTypes
		{
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return m_DataTypes ?? (m_DataTypes = new ObservableCollection<ITypeDefinition> ()); }
		}


		public bool IsRequired
		{
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return m_IsRequired; }
			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				if (m_IsRequired == value)
				{
					return;
				}

				if (m_IsRequired == value)
				{
					return;
				}

				OnPropertyChanging (nameof (IsRequired));
				m_IsRequired = value;
				OnPropertyChanged (nameof (IsRequired));
			}
		}


		/// <summary>
		/// Switching modes clears the other mode's choice. Leaving relationship mode drops
		/// ChildEntityDefinition; entering it drops SelectedDataType and forces IsRequired to
		/// false. Those nested setters raise their own notifications before OK is re-evaluated.
		/// </summary>
		public bool IsRelationship
		{
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return m_IsRelationship; }
			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				if (m_IsRelationship == value)
				{
					return;
				}

				if (m_IsRelationship == value)
				{
					return;
				}

				OnPropertyChanging (nameof (IsRelationship));
				m_IsRelationship = value;
				OnPropertyChanged (nameof (IsRelationship));

				if (!m_IsRelationship)
				{
					ChildEntityDefinition = null;
				}
				else
				{
					SelectedDataType = null;
					IsRequired = false;
				}

				OkButtonCommand.RaiseCanExecuteChanged ();
			}
		}


		/// <summary>
		/// Compared ordinally, so a change of letter case alone counts as a change and re-runs the
		/// OK checks, including the duplicate-name check.
		/// </summary>
		public string Name
		{
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return m_Name; }
			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				if (string.Equals (m_Name, value, StringComparison.Ordinal))
				{
					return;
				}

				if (string.Equals (m_Name, value, StringComparison.Ordinal))
				{
					return;
				}

				OnPropertyChanging (nameof (Name));
				m_Name = value;
				OnPropertyChanged (nameof (Name));
				OkButtonCommand.RaiseCanExecuteChanged ();
			}
		}


		public virtual bool IsCountableChangeAllowed
		{
			[MethodImpl (MethodImplOptions.NoInlining)]
			get => true;
		}


		/// <summary>
		/// Derived from the subclass's capability flags, not from the loaded property. It is true
		/// only when both contract fields are supported, and it decides whether commit creates or
		/// updates a data-transfer property.
		/// </summary>
		public bool IsDataTransfer
		{
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return SupportsContractName && SupportsContractType; }
		}


		/// <summary>
		/// Stored as is, null allowed. It reaches the model only when IsDataTransfer is true.
		/// </summary>
		[CanBeNull]
		public string ContractName
		{
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return m_ContractName; }
			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				if (string.Equals (m_ContractName, value, StringComparison.Ordinal))
				{
					return;
				}

				if (string.Equals (m_ContractName, value, StringComparison.Ordinal))
				{
					return;
				}

				OnPropertyChanging (nameof (ContractName));
				m_ContractName = value;
				OnPropertyChanged (nameof (ContractName));
			}
		}


		[CanBeNull]
		public string ContractType
		{
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return m_ContractType; }
			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				if (string.Equals (m_ContractType, value, StringComparison.Ordinal))
				{
					return;
				}

				if (string.Equals (m_ContractType, value, StringComparison.Ordinal))
				{
					return;
				}

				OnPropertyChanging (nameof (ContractType));
				m_ContractType = value;
				OnPropertyChanged (nameof (ContractType));
			}
		}


		/// <summary>
		/// Only stored here; no code in this class reads it.
		/// </summary>
		[CanBeNull]
		public string DefaultValue
		{
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return m_DefaultValue; }
			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				if (string.Equals (m_DefaultValue, value, StringComparison.Ordinal))
				{
					return;
				}

				if (string.Equals (m_DefaultValue, value, StringComparison.Ordinal))
				{
					return;
				}

				OnPropertyChanging (nameof (DefaultValue));
				m_DefaultValue = value;
				OnPropertyChanged (nameof (DefaultValue));
			}
		}


		public bool IsMerged
		{
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return m_IsMerged; }
			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				if (m_IsMerged == value)
				{
					return;
				}

				if (m_IsMerged == value)
				{
					return;
				}

				OnPropertyChanging (nameof (IsMerged));
				m_IsMerged = value;
				OnPropertyChanged (nameof (IsMerged));
			}
		}


		[CanBeNull]
		public ITypeDefinition EffectiveDataType
		{
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return m_EffectiveDataType; }
			// Private, so the value comes only from UpdateEffectiveDataType.
			[MethodImpl (MethodImplOptions.NoInlining)]
			private set
			{
				if (ReferenceEquals (m_EffectiveDataType, value))
				{
					return;
				}

				if (Equals (m_EffectiveDataType, value))
				{
					return;
				}

				OnPropertyChanging (nameof (EffectiveDataType));
				m_EffectiveDataType = value;
				OnPropertyChanged (nameof (EffectiveDataType));
			}
		}


		/// <summary>
		/// Re-evaluates OK, since a relationship needs a child definition.
		/// </summary>
		public IEntityDefinition ChildEntityDefinition
		{
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return m_ChildEntityDefinition; }
			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				if (ReferenceEquals (m_ChildEntityDefinition, value))
				{
					return;
				}

				if (Equals (m_ChildEntityDefinition, value))
				{
					return;
				}

				OnPropertyChanging (nameof (ChildEntityDefinition));
				m_ChildEntityDefinition = value;
				OnPropertyChanged (nameof (ChildEntityDefinition));
				OkButtonCommand.RaiseCanExecuteChanged ();
			}
		}


		/// <summary>
		/// Created lazily. UpdateControlsFromProperty appends the loaded child definition only when
		/// the list already has entries.
		/// </summary>
		public ObservableCollection<IEntityDefinition> EntityDefinitions
		{
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return m_EntityDefinitions ?? (m_EntityDefinitions = new ObservableCollection<IEntityDefinition> ()); }
		}


		/// <summary>
		/// Set to true when a loaded simple property's type is an
		/// EnumerationIndicatorTypeDefinition; nothing in this class resets it.
		/// </summary>
		public bool IsEnumerationIndicator
		{
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return m_IsEnumerationIndicator; }
			[MethodImpl (MethodImplOptions.NoInlining)]
			set
			{
				if (m_IsEnumerationIndicator == value)
				{
					return;
				}

				if (m_IsEnumerationIndicator == value)
				{
					return;
				}

				OnPropertyChanging (nameof (IsEnumerationIndicator));
				m_IsEnumerationIndicator = value;
				OnPropertyChanged (nameof (IsEnumerationIndicator));
			}
		}

		#endregion Properties
	}
}
